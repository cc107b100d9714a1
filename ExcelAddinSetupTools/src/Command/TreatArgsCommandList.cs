/*
 * Parses the program's arguments into TreatArgsCommand objects, one per argument, in argument
 * order. Each argument must start with '/', or a FormatException stops parsing. The name runs up
 * to the first '=', and the rest is split on ';' into values.
 */
using System;
using System.Collections.Generic;

namespace PRIVIVAN.Accounting.ExcelAddinSetupTools.Command
{
    public class TreatArgsCommandList : List<TreatArgsCommand>
    {
        public TreatArgsCommandList(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/"))
                {
                    List<string> values = new List<string>();

                    int indexArg = arg.IndexOf('=');
                    string command = string.Empty;

                    // Extract the command.
                    if (indexArg != -1)
                    {
                        // For "/MoveDirectory=a;b", '=' is at index 14, so this takes the 13
                        // characters after the slash: "MoveDirectory".
                        command = arg.Substring(1, indexArg - 1);

                        // Extract the values of the command.
                        indexArg++;
                        // An argument ending in '=' yields no values rather than one empty value.
                        if (arg.Length > indexArg)
                        {
                            string valuesCommand = arg.Substring(indexArg, arg.Length - indexArg);

                            // Split the values.
                            foreach (string value in valuesCommand.Split(';'))
                            {
                                values.Add(value);
                            }
                        }
                    }
                    else
                    {
                        command = arg.Substring(1, arg.Length - 1);
                    }

                    // Spaces are stripped from the name only; values keep theirs.
                    Add(new TreatArgsCommand(command.Replace(" ", string.Empty), values)); 
                }
                else
                {
                    throw new FormatException(string.Format("The command '{0}' don't have the command identifier '{1}'.", arg, '/'));
                }
            }
        }
    }
}
