/*
 * Contract for a controllable worker: a read-only release string, three settable boolean flags and
 * six parameterless lifecycle methods.
 */
namespace GiornaleBordoWinServ
{
    
    public interface WorkInterface
{
  string Release { get ; }     
  bool InStop { get; set; }
  bool InStart { get; set; }
  bool Started { get; set; }
  void Start ();
  void Stop ();
  void Suspend ();
  void Resume ();
  void ShutDown ();
  void Execute ();  
}


}
