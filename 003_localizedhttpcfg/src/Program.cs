/*
 * Registers an HTTP URL reservation for each command-line URL by running netsh once per URL,
 * granting it to the Everyone group under the name the local system gives that group. Each netsh
 * run finishes before the next one starts.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;

namespace localizedhttpcfg
{
    class Program
    {
        static void Main(string[] args)
        {
            SecurityIdentifier everyone = new System.Security.Principal.SecurityIdentifier("S-1-1-0");
            // netsh takes an account name rather than a SID, so the well-known Everyone SID is
            // translated to the local account name.
            IdentityReference translate = everyone.Translate(typeof(NTAccount));
            // Element 0 is the program path, so URLs start at index 1.
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs.Length > 1)
            {
                //プロセスのウィンドウスタイルを非表示に
                for (int i = 1; i < commandLineArgs.Length; i++)
                {
                    // A double quote or a trailing backslash would end or escape the quotes around
                    // url=, so such arguments are skipped silently.
                    if (commandLineArgs[i].IndexOf('"') >= 0 || commandLineArgs[i].EndsWith("\\"))
                    {
                        continue;
                    }
                    string netshArguments = "http add urlacl url=\"" + commandLineArgs[i] + "\" user=\"" +
                        translate.ToString() + "\"";
                    Process pro = new Process();
                    pro.EnableRaisingEvents = false;
                    pro.StartInfo.FileName = "netsh";
                    pro.StartInfo.Arguments = netshArguments;
                    pro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    pro.StartInfo.CreateNoWindow = true;
                    pro.Start();
                    // Waiting keeps the registrations one at a time, and netsh's exit code is not
                    // checked.
                    pro.WaitForExit();
                }
            }
            else
            {
                // With no URLs given, only this message is printed and nothing is registered.
                Console.WriteLine("require url parameters");
            }
            return;
        }
    }
}
