/*
 * Stand-in for the backup server, another program. It serves IU2000Server with Backup.NewBinding()
 * at http://localhost:8000/U2000 over a folder given on the command line; a stored run is
 * <folder>/<Folder>/<Name>. Tests host the same service in-process through Server.Start.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Common;
using Common.Data;

namespace BackupServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Server : IU2000Server
    {
        public const string Address = "http://localhost:8000/U2000";
        readonly string root;

        public Server(string root) { this.root = root; }

        string Stored(string folder, string name) { return Path.Combine(root, folder, name); }

        public CmdRlt Verify(string folder, string name, string make)
        {
            string file = Stored(folder, name);
            if (!File.Exists(file)) return new CmdRlt { Result = 1 };
            var u20 = new U20();
            string err = u20.ServerLoad(Gbl.users[0], file);
            if (err != null) return new CmdRlt { Result = 2, Message = err };
            return new CmdRlt { Result = (byte)(u20.U2000_make == make ? 3 : 4) };
        }

        public TransFileMessage DownLoad(TransFileMessage request)
        {
            var reply = new TransFileMessage { Folder = request.Folder, Name = request.Name };
            string file = Stored(request.Folder, request.Name);
            if (!File.Exists(file))
            {
                reply.RetResult = "0";
                return reply;
            }
            string err = U20.ServerLoad(file, out byte[] bytes);
            if (err != null)
            {
                reply.RetResult = "2";
                reply.RetMessage = err;
                return reply;
            }
            reply.RetResult = "1";
            reply.stream = new MemoryStream(bytes);
            return reply;
        }

        public CmdRlt DeleteFile(string folder, string name)
        {
            string file = Stored(folder, name);
            if (!File.Exists(file)) return new CmdRlt { Result = 1 };
            File.Delete(file);
            return new CmdRlt { Result = 2 };
        }

        /// <summary>Opens a host of the service over root at Address; the caller closes it.</summary>
        public static ServiceHost Start(string root)
        {
            var host = new ServiceHost(new Server(root));
            var binding = Backup.NewBinding();
            // Under Mono the default wildcard mode listens on every address; Exact keeps it on loopback.
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;
            host.AddServiceEndpoint(typeof(IU2000Server), binding, Address);
            host.Open();
            return host;
        }

        static int Main(string[] args)
        {
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: BackupServer.exe <folder>");
                return 1;
            }
            Start(args[0]);
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " at " + Address + "; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
