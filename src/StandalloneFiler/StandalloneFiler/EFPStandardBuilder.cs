/*
 * Turns a filing's data provider into output files on disk. Build runs the self-submit build and,
 * for 1098/1099 media types, renames vendor totals when any company has a vendor flagged as
 * corrected. It then empties the output directory and writes the filing, build result, files,
 * errors and totals, reporting progress to the callback in steps out of four. EditAndBuild adds an
 * interactive editor step before Build and keeps the edited data as gzip-compressed XML in the
 * editor cache directory, so a later run can offer to reload it.
 */
using Syvetix.EFP;
using Syvetix.EFP.Core;
using Syvetix.EFP.DataProviderToXml;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCore;
using Syvetix.EFP.Editor;
using Syvetix.EFP.IDataProvider;
using Syvetix.EFP.IEFPBuilder;
using Syvetix.EFP.XmlDataProvider;
using StandAloneFiler.IEFPBuilder;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace Syvetix.StandAloneFiler
{
    public class EFPStandardBuilder : IEFPBuilder
    {
        /// <summary>
        /// Steps run in a fixed order: build, relabel totals, report step 2, clear the directory,
        /// write output, then report steps 3 and 4. The directory is cleared only after the build,
        /// so a build that throws leaves earlier output in place.
        /// </summary>
        public BuildResult Build(AtlasEFiling eFiling, IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory)
        {
            BuildResult result = EFPBuilder.BuildForSelfSubmit(dataProvider, eFiling.SubmissionType, eFiling.AtlasID, eFiling.ReportingPeriodBeginDate, eFiling.ReportingPeriodEndDate, SourceWorkspaceType.Filing);
            // This is a substring match, so a media type such as "1099-MISC" or "1098-T" also
            // enables the relabelling.
            if (eFiling.CrmMagMediaType.Contains("1099") || eFiling.CrmMagMediaType.Contains("1098"))
            {
                var areCorrectedVendors = false;
                foreach (var company in dataProvider.Companies)
                {
                    // The flag is checked before each company is scanned, so scanning stops after
                    // the first company that has a corrected vendor.
                    if (areCorrectedVendors)
                        break;
                    areCorrectedVendors = determineIfVendorsAreCorrectedToChangeTotalText(dataProvider, company);
                }
                if (areCorrectedVendors)
                {
                    // Every total whose name contains the phrase is renamed. For example, "Total
                    // Vendors: 12" becomes "Total Corrected Vendors: 12". The new text does not
                    // contain "Total Vendors", so a name is never rewritten twice.
                    for (int i = 0; i < result.Totals.Count; i++)
                    {
                        if (result.Totals[i].TotalName.Contains("Total Vendors"))
                        {
                            result.Totals[i].TotalName = result.Totals[i].TotalName.Replace("Total Vendors", "Total Corrected Vendors");
                        }
                    }
                }
            }
            // Reports step 2 of 4 after the build result and its totals are final.
            callback(2, 4);

            // cleanup existing files
            foreach (var file in Directory.EnumerateFiles(outputDirectory))
            {
                // A file that cannot be deleted is skipped without error, so a locked file does
                // not stop the build. Only files directly in the directory are enumerated;
                // subdirectories are left as they are.
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }

            // write AtlasEFiling xml file
            EFPBuilder.WriteAtlasEFilingXmlFile(eFiling, outputDirectory);
            // write BuildResult xml file
            EFPBuilder.WriteBuildResultXmlFile(result, outputDirectory);
            // write files
            EFPBuilder.WriteFiles(result, outputDirectory);
            // write errors and totals
            EFPBuilder.WriteErrorsFilesParametersAndTotalsFromNewBuild(result, outputDirectory);

            // Steps 3 and 4 are reported back to back once all writes have returned.
            callback(3, 4);
            callback(4, 4);

            return result;
        }

        /// <summary>
        /// Scans the company's vendor lists for each 1098 and 1099 form in turn. The flag is tested
        /// at the top of each loop, so a corrected vendor makes the next iteration, or the first
        /// iteration of a later non-empty list, return true. If the match is the last vendor
        /// checked, the final return still gives true. The company dictionary must hold a
        /// "CompanyID" entry; its string form is passed to every lookup.
        /// </summary>
        private bool determineIfVendorsAreCorrectedToChangeTotalText(IDataProvider dataProvider, Dictionary<string, object> company)
        {
            var areCorrectedVendors = false;
            foreach (var vendor1098 in dataProvider.Vendor1098s(company["CompanyID"].ToString()))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1098);
            }
            foreach (var vendor1098c in dataProvider.Vendor1098Cs(company["CompanyID"].ToString()))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1098c);
            }
            foreach (var vendor1098t in dataProvider.Vendor1098Ts(company["CompanyID"].ToString()))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1098t);
            }
            // Several of these lookups take a second argument, and null is passed for it.
            foreach (var vendor1099b in dataProvider.Vendor1099Bs(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099b);
            }
            foreach (var vendor1099c in dataProvider.Vendor1099Cs(company["CompanyID"].ToString()))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099c);
            }
            foreach (var vendor1099div in dataProvider.Vendor1099Divs(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099div);
            }
            foreach (var vendor1099int in dataProvider.Vendor1099Ints(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099int);
            }
            foreach (var vendor1099k in dataProvider.Vendor1099Ks(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099k);
            }
            foreach (var vendor1099misc in dataProvider.Vendor1099Miscs(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099misc);
            }
            foreach (var vendor1099oid in dataProvider.Vendor1099Oids(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099oid);
            }
            foreach (var vendor1099patr in dataProvider.Vendor1099Patrs(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099patr);
            }
            foreach (var vendor1099r in dataProvider.Vendor1099Rs(company["CompanyID"].ToString(), null))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099r);
            }
            foreach (var vendor1099s in dataProvider.Vendor1099Ss(company["CompanyID"].ToString()))
            {
                if (areCorrectedVendors)
                    return true;
                areCorrectedVendors = determineIfCorrectedVendor(vendor1099s);
            }
            return areCorrectedVendors;
        }

        /// <summary>
        /// Returns true only when the key exists and the value's string form parses as a Boolean
        /// true. For example, "True" or "true" gives true, while "1", "Y" or "False" gives false.
        /// </summary>
        private bool determineIfCorrectedVendor(Dictionary<string, object> vendor)
        {
            var isCorrected = false;
            if (vendor.ContainsKey("Corrected1099Indicator"))
            {
                if (Boolean.TryParse(vendor["Corrected1099Indicator"].ToString(), out isCorrected) && isCorrected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the parent directory before writing, and FileMode.Create overwrites any earlier
        /// cache file. The GZip stream is closed before the file stream, so the compressed trailer
        /// is written before the file is closed.
        /// </summary>
        public static void SaveDataProviderToDisk(IDataProvider prov, string jur, string type, string fullFilePathAndFile)
        {
            var xmlBytes = prov.GetXmlFile(jur, type);
            Directory.CreateDirectory(Path.GetDirectoryName(fullFilePathAndFile));
            using (FileStream fs = new FileStream(fullFilePathAndFile, FileMode.Create))
            {
                using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
                {
                    gz.Write(xmlBytes, 0, xmlBytes.Length);
                }
            }
        }

        /// <summary>
        /// Returns null when the file does not exist, and callers check for that. It reverses
        /// SaveDataProviderToDisk: it decompresses in 4096-byte chunks until Read returns 0, then
        /// builds the provider from the full XML bytes.
        /// </summary>
        public static XmlDataProvider LoadDataProviderFromDisk(string jurisdiction, string type, string filePath)
        {
            if (!File.Exists(filePath))
                return null;
            var fileBytes = File.ReadAllBytes(filePath);
            using (var mem = new MemoryStream(fileBytes))
            {
                using (GZipStream gz = new GZipStream(mem, CompressionMode.Decompress))
                {
                    byte[] uncompressedBytes = new byte[4096];
                    using (MemoryStream ms = new MemoryStream())
                    {
                        int bytesRead = 0;
                        do
                        {
                            bytesRead = gz.Read(uncompressedBytes, 0, uncompressedBytes.Length);
                            if (bytesRead > 0)
                                ms.Write(uncompressedBytes, 0, bytesRead);
                        }
                        while (bytesRead > 0);
                        fileBytes = ms.ToArray();
                    }
                }
            }
            return new XmlDataProvider(fileBytes);
        }

        public BuildResult EditAndBuild(AtlasEFiling eFiling, IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory, string editorCacheDirectory, bool isThirdParty)
        {
            // The cache file name is fixed, so each run overwrites the edits from the previous OK.
            var cachePath = Path.Combine(editorCacheDirectory, "edited.out.xml");

            if (File.Exists(cachePath))
            {
                var loaded = EFPStandardBuilder.LoadDataProviderFromDisk(eFiling.Jurisdiction, eFiling.Type, cachePath);
                // The user is asked only when the cache file loads. Answering No keeps the
                // caller's provider, but the cache file stays on disk.
                if (loaded != null)
                {
                    var res = MessageBox.Show("You have previously made edits to this data.  Would you like to reload those edits?", "Load Previous Edits?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (res == DialogResult.Yes)
                        dataProvider = loaded;
                }
            }

            var form = new PTSEditForm("Filing", eFiling.Jurisdiction, eFiling.Type, eFiling.AtlasID, dataProvider, eFiling.FriendlyDisplayName, eFiling.CrmMagMediaType, eFiling.CrmSubType, isThirdParty);
            var dr = form.ShowDialog();

            // On OK, the edited provider is saved to the cache first and then built, so the saved
            // edits match what was filed.
            if (dr == DialogResult.OK)
            {
                EFPStandardBuilder.SaveDataProviderToDisk(
                    form.DataProvider,
                    eFiling.Jurisdiction,
                    eFiling.Type,
                    cachePath);
                return Build(eFiling, form.DataProvider, callback, outputDirectory);
            }
            else if (dr == DialogResult.Cancel)
            {
                return Build(eFiling, dataProvider, callback, outputDirectory);
            }

            // Any dialog result other than OK or Cancel ends here with an exception, and no build
            // runs.
            throw new Exception("Error occured in Advanced Mode Editor that returned an unknown DialogResult.");
        }

        /// <summary>
        /// Returns false for AtlasID 5 and 12 and true for every other filing.
        /// </summary>
        public bool ClaimResponsibility(AtlasEFiling eFiling)
        {
            if (eFiling.AtlasID == 5 || eFiling.AtlasID == 12)
                return false;
            return true;
        }
    }
}
