/*
 * Holds one parsed command-line command: its name and the values that followed it.
 */
using System;
using System.Collections.Generic;

namespace PRIVIVAN.Accounting.ExcelAddinSetupTools.Command
{
    public class TreatArgsCommand
    {
        public string Command;
        public List<string> Values;
        
        public TreatArgsCommand(string command, List<string> values)
        {
            if (command == null)
            {
                throw new ArgumentNullException("A command can't be null.");
            }

            Command = command;
            // A null values list leaves this empty list in place, so callers can check
            // Values.Count without a null test.
            Values = new List<string>();

            if (values != null)
            {
                Values = values;
            }
        }
    }
}
