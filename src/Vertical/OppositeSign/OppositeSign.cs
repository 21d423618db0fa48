/*
 * Reads pairs of counterpart sign names from Alteregos.ini in the configs folder into two parallel
 * lists, where original[i] and alter[i] form a pair; InitiateList must run before either list is
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZWTraffic.Base;

namespace ZWTraffic.Vertical.OppositeSign
{
    internal class OppositeSign
    {
        internal List<string> original;
        internal List<string> alter;


        public void InitiateList()
        {
            original = new List<string>();
            alter = new List<string>();
            string[] text = wczytajPlik();
            foreach (string line in text)
            {
                string[] parsed = line.Split(',');
                // Lines without a comma are skipped, and fields past the second are ignored.
                if (parsed.Length < 2) continue;
                original.Add(parsed[0]);
                alter.Add(parsed[1]);
            }
        }
        private string[] wczytajPlik()
        {
            return File.ReadAllLines(ZWTraffic_App.ConfigsPath + "\\Alteregos.ini");
        }
    }
}
