// Stand-in for the backup tool's command line (acrocmd.exe), written from what Zenbevel.CommandLine
// sends and parses. Verbs: get node_children, get node_backups, mount mssql_database,
// umount mssql_database, each with --name=value options; the result goes as an XML log to --log.
// The vault (--loc) is a folder of plain text files:
//   catalog.txt      one backup a line, tab-separated: server, instance, database,
//                    date (dd.MM.yyyy HH:mm:ss), archive, backup id
//   credentials.txt  optional: the accepted --credentials values ("user,password"), one a line
//   mounted.txt      kept by mount/umount: target item, source item, archive, backup, SQL login
// Catalog node ids are GUIDs made from the node's path. Vaults mounted from are listed in
// vaults.txt beside this program, so umount (which gets no --loc) finds them. Stdin is never read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Acrocmd
{
    class Failure : Exception
    {
        public readonly string Code;
        public readonly Failure Cause;
        public Failure(string message, string code, Failure cause = null) : base(message) { Code = code; Cause = cause; }
    }

    static class Program
    {
        const string BadArguments = "1", NotFound = "2", CannotOpen = "3", AccessDenied = "262164";
        static readonly string Vaults = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vaults.txt");

        static int Main(string[] args)
        {
            string verb = string.Join(" ", args.Take(2)), bad = null, log;
            var opt = new Dictionary<string, string>();
            foreach (string a in args.Skip(2))
            {
                int eq = a.IndexOf('=');
                string name = a.StartsWith("--") && eq > 2 ? a.Substring(2, eq - 2) : null;
                // The mount's second --credentials, after the destination, is the SQL login.
                if (name == "credentials" && opt.ContainsKey("destination_instance")) name = "sql_credentials";
                if (name == null || opt.ContainsKey(name)) bad = a; else opt[name] = a.Substring(eq + 1);
            }
            if (!opt.TryGetValue("log", out log)) { Console.Error.WriteLine("--log is required."); return 1; }
            Failure error = bad == null ? null : new Failure("Unexpected argument: " + bad, BadArguments);
            object list = null;
            try { if (error == null) list = Run(verb, opt); }
            catch (Failure f) { error = f; }
            new XElement(verb.Replace(' ', '_'), new XElement("output_data", ErrorXml(error, "error", verb), list)).Save(log);
            return error == null ? 0 : 1;
        }

        static XElement ErrorXml(Failure f, string tag, string verb)
        {
            return f == null ? null : new XElement(tag, new XElement("message", f.Message), new XElement("code", f.Code),
                new XElement("line_tag", verb), ErrorXml(f.Cause, "cause", verb));
        }

        static string Get(Dictionary<string, string> opt, string name)
        {
            string value;
            if (!opt.TryGetValue(name, out value)) throw new Failure("--" + name + " is required.", BadArguments);
            return value;
        }

        static string Id(IEnumerable<string> path)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", path)))).ToString();
        }

        static List<string[]> Lines(string file)
        {
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList() : new List<string[]>();
        }

        static XElement Run(string verb, Dictionary<string, string> opt)
        {
            if (verb == "umount mssql_database") { Umount(Get(opt, "items")); return null; }
            string vault = Get(opt, "loc"), credentials, id;
            string catalogFile = Path.Combine(vault, "catalog.txt"), credentialsFile = Path.Combine(vault, "credentials.txt");
            if (!File.Exists(catalogFile)) throw new Failure("Cannot open the location " + vault + ": no catalog.", CannotOpen);
            opt.TryGetValue("credentials", out credentials);
            if (File.Exists(credentialsFile) && !File.ReadAllLines(credentialsFile).Contains(credentials))
                throw new Failure("Cannot open the location " + vault + ".", CannotOpen, new Failure("Access denied.", AccessDenied));
            List<string[]> catalog = Lines(catalogFile);

            if (verb == "mount mssql_database")
                return Mount(vault, catalog, Get(opt, "arc"), Get(opt, "backup"), Get(opt, "items"), Get(opt, "destination_instance"),
                    opt.TryGetValue("sql_credentials", out credentials) ? credentials.Split(',')[0] : "");

            // Depth of the node: 0 root, 1 server, 2 instance, 3 database.
            int depth = opt.TryGetValue("node_id", out id) ? Enumerable.Range(1, 3).FirstOrDefault(d => catalog.Any(l => Id(l.Take(d)) == id)) : 0;
            if (id != null && depth == 0) throw new Failure("Node " + id + " is not found.", NotFound);
            var lines = catalog.Where(l => depth == 0 || Id(l.Take(depth)) == id);
            if (verb == "get node_children")
                return new XElement("list", depth == 3 ? null : lines.GroupBy(l => l[depth]).Select(g => new XElement("node_children",
                    new XElement("name", g.Key), new XElement("guid", Id(g.First().Take(depth + 1))))));
            if (verb == "get node_backups")
                return new XElement("list", lines.Select(l => new XElement("node_property", new XElement("date", l[3]),
                    new XElement("location", vault), new XElement("archive", l[4]), new XElement("backup", l[5]), new XElement("item", l[1] + "/" + l[2]))));
            throw new Failure("Unknown command: " + verb, BadArguments);
        }

        static IEnumerable<string> MountedFiles()
        {
            return (File.Exists(Vaults) ? File.ReadAllLines(Vaults) : new string[0]).Select(v => Path.Combine(v, "mounted.txt"));
        }

        static XElement Mount(string vault, List<string[]> catalog, string archive, string backup, string item, string instance, string sqlLogin)
        {
            if (!catalog.Any(l => l[4] == archive && l[5] == backup && l[1] + "/" + l[2] == item))
                throw new Failure("Backup " + backup + " of " + item + " is not found in " + archive + ".", NotFound);
            var taken = new HashSet<string>(MountedFiles().SelectMany(f => Lines(f)).Select(l => l[0]));
            string name = instance + "/" + item.Substring(item.IndexOf('/') + 1) + "_mounted", target = name;
            for (int n = 2; taken.Contains(target); n++) target = name + "_" + n;
            File.AppendAllText(Path.Combine(vault, "mounted.txt"), string.Join("\t", target, item, archive, backup, sqlLogin) + "\n");
            if (!(File.Exists(Vaults) && File.ReadAllLines(Vaults).Contains(vault))) File.AppendAllText(Vaults, vault + "\n");
            return new XElement("list", new XElement("row", new XElement("source_database", item), new XElement("target_database", target)));
        }

        static void Umount(string target)
        {
            foreach (string file in MountedFiles())
            {
                List<string[]> lines = Lines(file);
                if (lines.RemoveAll(l => l[0] == target) == 0) continue;
                File.WriteAllLines(file, lines.Select(l => string.Join("\t", l)));
                return;
            }
            throw new Failure("Database " + target + " is not mounted.", NotFound);
        }
    }
}
