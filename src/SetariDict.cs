using System;
using System.Collections.Generic;
using System.IO;

namespace Quanotra
{
    /// <summary>
    /// Setarile driverului, citite din liniile Cheie=Valoare ale fisierului ini
    /// </summary>
    public class SetariDict
    {
        private Dictionary<string, string> dictionar = new Dictionary<string, string>();

        public Dictionary<string, string> Dictionar
        {
            get { return dictionar; }
        }

        /// <summary>
        /// Citeste fisierul; un nume relativ este cautat in folderul bibliotecii
        /// </summary>
        public void LoadFrom(string fisier)
        {
            string[] lines = File.ReadAllLines(Path.Combine(GetProcessFolder(), fisier));

            dictionar.Clear();
            foreach (string s in lines)
            {
                int pozitie = s.IndexOf('=');
                if (pozitie > 0)
                    dictionar[s.Substring(0, pozitie)] = s.Substring(pozitie + 1);
            }
        }

        public static string GetProcessFolder()
        {
            return QuanotraDrv.GetProcessFolder();
        }
    }
}
