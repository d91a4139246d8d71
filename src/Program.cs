/*
 * Constructing ExecutionProcess performs the whole reinstall-and-start sequence.
 */
namespace InstallServices
{
    class Program

    {

        static void Main(string[] args)
        {
            ExecutionProcess processInstall = new ExecutionProcess();
            
        }
    }
}
