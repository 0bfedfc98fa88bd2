/*
 * Plain record of four string fields, each starting empty rather than null.
 */
namespace ObleRio.WolShutdown
{
  public class PcRec
  {
    public string Name = "", Mac = "", Ip = "", Note = "";
  }
}
