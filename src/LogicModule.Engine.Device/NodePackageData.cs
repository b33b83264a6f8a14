/*
 * Holds one node package's identity, file paths, node names, developer info and license state. New
 * packages start with LicenseModel.None and LicenseValid true, so they pass license checks until
 * UpdateLicenses changes that.
 */
using System;
using System.Collections.Generic;
using LogicModule.Engine.Core;

namespace LogicModule.Engine.Device
{
    public class NodePackageData
    {
        public NodePackageData(string fileContainerId, string filePath)
        {
            FileContainerId = fileContainerId;
            FilePath = filePath;
            License = LicenseModel.None;
            LicenseValid = true;
        }

        public string FileContainerId { get; private set; }
        public string FilePath { get; set; }
        public string AssemblyPath { get; set; }

        /// <summary>
        /// Stays null until SetNodes is called; such packages are left out of GDS package listings.
        /// </summary>
        public IEnumerable<string> Nodes { get; private set; }
        public void SetNodes(IEnumerable<string> value)
        {
            Nodes = value;
        }

        public LicenseModel License { get; set; }
        public bool LicenseValid { get; set; }
        public DateTime? LicenseDate { get; set; }

        public IDictionary<string, string> DeveloperInfo { get; private set; }
        public void SetDeveloperInfo(IDictionary<string, string> value)
        {
            DeveloperInfo = value;
        }
    }
}
