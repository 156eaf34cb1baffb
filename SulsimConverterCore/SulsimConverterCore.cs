using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonHelper;
using Simulator;

namespace SulsimConverterCoreNamespace
{
    /// <summary>
    /// A source case is text with one unit a line, "unit type,unit name"; blank lines and lines
    /// starting with '#' are skipped. Each unit becomes a simulator operation of the type the
    /// table below maps it to. The worker thread converts while the UI thread asks and removes,
    /// so inputs and outcomes are kept in concurrent dictionaries.
    /// </summary>
    public class SulsimConverterCore : ISulsimConverterCore
    {
        #region Private Fields
        /// <summary>
        /// The units of a sulphur recovery flowsheet and the simulator operation each becomes.
        /// </summary>
        private static readonly Dictionary<string, string> _operationTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ReactionFurnace", "SulsimReactionFurnaceOp" },
            { "WasteHeatBoiler", "SulsimWasteHeatBoilerOp" },
            { "Condenser", "SulsimCondenserOp" },
            { "Reheater", "SulsimReheaterOp" },
            { "Converter", "SulsimCatalyticConverterOp" },
            { "Incinerator", "SulsimIncineratorOp" }
        };

        private readonly ConcurrentDictionary<string, List<(string Type, string Name)>> _inputs = new ConcurrentDictionary<string, List<(string Type, string Name)>>();
        private readonly ConcurrentDictionary<string, ConversionRecord> _results = new ConcurrentDictionary<string, ConversionRecord>();
        private SimulatorApplication _application;

        private class ConversionRecord
        {
            public int TotalUnits;
            public int ConvertedUnits;
            public int FailedUnits;
            public int NoConvertedUnits;
            public readonly StringBuilder StatusInfo = new StringBuilder();
        }
        #endregion

        #region Simulator
        public bool IsHYSYSLaunched
        {
            get { return _application != null; }
        }

        public bool LaunchHYSYSApplication()
        {
            try
            {
                _application = SimulatorApplication.Start();
                return true;
            }
            catch (Exception ex)
            {
                DataLogger.WriteContentToLogFile(string.Format("Starting the simulator failed: {0}", ex.Message));
                return false;
            }
        }

        public void QuitHYSYSApplication()
        {
            if (_application != null)
            {
                _application.Quit();
                _application = null;
            }
        }
        #endregion

        #region Conversion
        /// <summary>
        /// An earlier input of the same source is dropped first, so a failed read never leaves a
        /// stale one to convert.
        /// </summary>
        public bool GenerateInput(string sourcePath)
        {
            _inputs.TryRemove(sourcePath, out _);

            List<(string Type, string Name)> units;
            try
            {
                units = File.ReadAllLines(sourcePath)
                    .Select(x => x.Trim())
                    .Where(x => x.Length > 0 && !x.StartsWith("#"))
                    .Select(x => x.Split(new[] { ',' }, 2))
                    .Select(x => (x[0].Trim(), x.Length > 1 ? x[1].Trim() : string.Empty))
                    .ToList();
            }
            catch (Exception ex)
            {
                DataLogger.WriteContentToLogFile(string.Format("Reading {0} failed: {1}", sourcePath, ex.Message));
                return false;
            }

            if (units.Count == 0)
            {
                return false;
            }

            _inputs[sourcePath] = units;
            return true;
        }

        /// <summary>
        /// Units of an unmapped type are not converted and units the simulator refuses have failed.
        /// Success when every unit converted, SucceedWithWarning when only some did, and
        /// CriticalError when the simulator is not launched, there is no input, no unit converted
        /// or the case could not be saved.
        /// </summary>
        public ConversionResult ConvertCaseToHYSYS(string sourcePath, string targetPath, ConversionType conversionType)
        {
            ConversionRecord record = new ConversionRecord();
            _results[sourcePath] = record;

            List<(string Type, string Name)> units;
            if (!IsHYSYSLaunched || !_inputs.TryGetValue(sourcePath, out units))
            {
                record.StatusInfo.AppendLine("No input was generated, or the simulator is not launched.");
                return ConversionResult.CriticalError;
            }

            SimulationCase simulationCase = _application.NewCase();
            foreach (var unit in units)
            {
                string operationType;
                if (!_operationTypes.TryGetValue(unit.Type, out operationType))
                {
                    record.NoConvertedUnits++;
                    record.StatusInfo.AppendLine(string.Format("Unit {0}: type {1} is not supported, not converted.", unit.Name, unit.Type));
                }
                else if (simulationCase.AddOperation(unit.Name, operationType))
                {
                    record.ConvertedUnits++;
                    record.StatusInfo.AppendLine(string.Format("Unit {0}: converted to {1}.", unit.Name, operationType));
                }
                else
                {
                    record.FailedUnits++;
                    record.StatusInfo.AppendLine(string.Format("Unit {0}: refused by the simulator, failed.", unit.Name));
                }
            }
            record.TotalUnits = units.Count;

            if (record.ConvertedUnits == 0)
            {
                return ConversionResult.CriticalError;
            }

            try
            {
                if (conversionType == ConversionType.SRUTempalte)
                {
                    simulationCase.SaveAsTemplate(targetPath);
                }
                else
                {
                    simulationCase.SaveAs(targetPath);
                }
            }
            catch (Exception ex)
            {
                record.StatusInfo.AppendLine(string.Format("Saving {0} failed: {1}", targetPath, ex.Message));
                return ConversionResult.CriticalError;
            }

            return record.ConvertedUnits == record.TotalUnits ? ConversionResult.Success : ConversionResult.SucceedWithWarning;
        }
        #endregion

        #region Results
        public bool IsFileConvertered(string sourcePath)
        {
            return sourcePath != null && _results.ContainsKey(sourcePath);
        }

        public void RemoveConversionResult(string sourcePath)
        {
            _results.TryRemove(sourcePath, out _);
        }

        public void GetConversionResult(string sourcePath, ref int totalUnits, ref int convertedUnits, ref int failedUnits, ref int noConvertedUnits)
        {
            ConversionRecord record = GetRecord(sourcePath);
            totalUnits = record.TotalUnits;
            convertedUnits = record.ConvertedUnits;
            failedUnits = record.FailedUnits;
            noConvertedUnits = record.NoConvertedUnits;
        }

        public string GetConversionStatusInfo(string sourcePath)
        {
            return GetRecord(sourcePath).StatusInfo.ToString();
        }

        private ConversionRecord GetRecord(string sourcePath)
        {
            ConversionRecord record;
            return _results.TryGetValue(sourcePath, out record) ? record : new ConversionRecord();
        }
        #endregion
    }
}
