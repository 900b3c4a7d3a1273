// Stand-in for the Silverlight 5 browser plug-in and its hosting page: the start command of the shell, e.g.
// dotnet run --project stubs/SilverlightHost -- --site http://127.0.0.1:5080/ --init UserId=DEMO,GroupId=G1,Password=Demo1234
using System;

namespace SilverlightHost
{
    /// <summary>
    /// Starts the shell, then runs the commands read from standard input, one a line.
    /// </summary>
    public static class Program
    {
        /// <summary>Exit code 2 for wrong options.</summary>
        public static int Main(string[] args)
        {
            Host objHost;
            try
            {
                objHost = new Host(args);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                Console.Error.WriteLine(ex.Message + Environment.NewLine + Host.Help);
                return 2;
            }
            Console.Write(objHost.Start());
            string strLine;
            while (!objHost.HasQuit && (strLine = Console.ReadLine()) != null)
                Console.Write(objHost.Execute(strLine));
            return 0;
        }
    }
}
