// The client installer's part: check the server URL, then write Parameters.txt, printing what
// each step returns (an installer stores these strings in its properties).
//   mono bin/SetupSteps.exe URL USER PASSWORD FOLDER
using System;
using Symeza.Sync.Setup.Functoid;

namespace SetupSteps
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: SetupSteps.exe URL USER PASSWORD FOLDER");
                return 2;
            }
            Console.WriteLine("CheckUrl: {0}", new Url().CheckUrl(args[0]));
            Console.WriteLine("CreateDatabase: \"{0}\"", new Database().CreateDatabase(args[0], args[1], args[2], args[3]));
            return 0;
        }
    }
}
