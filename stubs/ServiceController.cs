// Stand-in for the Windows service control manager, which this machine does not have. A service
// counts as installed while the file services/NAME exists in the working folder; stubs/installutil
// writes and removes that file.
using System.IO;

namespace System.ServiceProcess
{
    public class ServiceController : ComponentModel.Component
    {
        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        public void Start()
        {
            string file = Path.Combine("services", name);
            if (!File.Exists(file))
            {
                throw new InvalidOperationException("Service " + name + " is not installed on this computer.");
            }
            File.WriteAllText(file, "Running");
        }
    }
}
