/* Stand-in for Windows' dwmapi.dll (the desktop window manager), which does not exist
   outside Windows. It holds only the function KyForm calls and answers as Windows does
   when no desktop composition runs: nothing is written, a failure HRESULT is returned,
   and KyForm keeps Form.Bounds. */

#define DWM_E_COMPOSITIONDISABLED ((int)0x80263001)

int DwmGetWindowAttribute(void *hwnd, int attr, void *value, int size)
{
  (void)hwnd; (void)attr; (void)value; (void)size;
  return DWM_E_COMPOSITIONDISABLED;
}
