/*
 * Formats a byte count with 1024-based units from B up to TB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenbevel.CommandLine;
using Zenbevel.MsSql;
using Zenbevel.Net;
using DataExtractor.Models;

namespace DataExtractor.MainWizard.Controls {
    public static class LongToBytesExtension {
        static LongToBytesExtension() {
            Units = new List<string> { "B", "KB", "MB", "GB", "TB" };
        }

        public static string ToBytes(this long bytes) {
            // Level is floor(log base 1024), capped at TB; for example 1536 gives level 1, 1.5 and
            // "1.50 KB", while 500 gives "500 B". Zero and negatives use level 0 and whole-number
            // formatting.
            double level = Math.Floor((bytes > 0 ? Math.Log(bytes) : 0) / Math.Log(k));
            level = Math.Min(level, Units.Count - 1);
            double tryBytes = bytes / Math.Pow(k, level);

            return tryBytes.ToString(level == 0 ? "F0" : "F" + PRECISION) + " " + Units[(int)level];
        }

        static IList<string> Units;

        #region Const
        const int PRECISION = 2;
        const int k = 1024;
        #endregion
    }
}
