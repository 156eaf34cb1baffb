// Stand-in for a case of the process simulator: it holds named operations of a given type and
// saves itself, as a case or as a template, to a plain text file that lists them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Simulator
{
    public class SimulationCase
    {
        /// <summary>
        /// Operation names with their types, in the order they were added.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _operations = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Refuses an empty name, and a name the case already holds in any letter case.
        /// </summary>
        public bool AddOperation(string name, string operationType)
        {
            if (string.IsNullOrWhiteSpace(name) || _operations.Any(x => string.Equals(x.Key, name, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            _operations.Add(new KeyValuePair<string, string>(name, operationType));
            return true;
        }

        /// <summary>
        /// Writes the case, replacing an existing file: a first line "Case", then one line
        /// "type,name" per operation.
        /// </summary>
        public void SaveAs(string path)
        {
            Save(path, "Case");
        }

        /// <summary>
        /// As SaveAs, with the first line "Template".
        /// </summary>
        public void SaveAsTemplate(string path)
        {
            Save(path, "Template");
        }

        private void Save(string path, string kind)
        {
            File.WriteAllLines(path, new[] { kind }.Concat(_operations.Select(x => string.Format("{0},{1}", x.Value, x.Key))));
        }
    }
}
