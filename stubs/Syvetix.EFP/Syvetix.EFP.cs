// Stands in for Syvetix's EFP libraries, which cannot be had here: a plain builder, data read from XML, a grid editor.
using Syvetix.EFP.Core;
using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Syvetix.EFP
{
    public class AtlasEFiling
    {
        public int AtlasID { get; set; }
        public string SubmissionType { get; set; }
        public DateTime ReportingPeriodBeginDate { get; set; }
        public DateTime ReportingPeriodEndDate { get; set; }
        public string CrmMagMediaType { get; set; }
        public string CrmSubType { get; set; }
        public string Jurisdiction { get; set; }
        public string Type { get; set; }
        public string FriendlyDisplayName { get; set; }
    }
}

namespace Syvetix.EFP.EFPCommon
{
    public enum SourceWorkspaceType
    {
        Filing
    }
}

namespace Syvetix.EFP.IEFPBuilder
{
    public delegate void FilingInfoDelegate(int step, int steps);
}

namespace Syvetix.EFP.Core
{
    public class BuildResult
    {
        public List<string> Parameters = new List<string>();
        public List<string> Errors = new List<string>();
        public List<BuildFile> Files = new List<BuildFile>();
        public List<BuildTotal> Totals = new List<BuildTotal>();
    }

    public class BuildFile
    {
        public string FileName;
        public string Contents;
    }

    public class BuildTotal
    {
        public string TotalName;
        public int Value;
    }
}

namespace Syvetix.EFP.IDataProvider
{
    public interface IDataProvider
    {
        List<Dictionary<string, object>> Companies { get; }
        List<Dictionary<string, object>> Vendor1098s(string companyID);
        List<Dictionary<string, object>> Vendor1098Cs(string companyID);
        List<Dictionary<string, object>> Vendor1098Ts(string companyID);
        List<Dictionary<string, object>> Vendor1099Bs(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Cs(string companyID);
        List<Dictionary<string, object>> Vendor1099Divs(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Ints(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Ks(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Miscs(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Oids(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Patrs(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Rs(string companyID, string state);
        List<Dictionary<string, object>> Vendor1099Ss(string companyID);
        byte[] GetXmlFile(string jurisdiction, string type);
    }
}

namespace Syvetix.EFP.DataProviderToXml
{
    public static class DataProviderToXml
    {
        public static DataSet ToDataSet(byte[] xml)
        {
            var data = new DataSet();
            data.ReadXml(new MemoryStream(xml));
            return data;
        }

        public static byte[] ToXml(DataSet data)
        {
            var stream = new MemoryStream();
            data.WriteXml(stream);
            return stream.ToArray();
        }
    }
}

namespace Syvetix.EFP.XmlDataProvider
{
    public class XmlDataProvider : IDataProvider.IDataProvider
    {
        public XmlDataProvider(byte[] xml)
        {
            Data = DataProviderToXml.DataProviderToXml.ToDataSet(xml);
        }

        public DataSet Data { get; }

        public List<Dictionary<string, object>> Companies => rows("Company", null);

        public List<Dictionary<string, object>> Vendor1098s(string companyID) => rows("Vendor1098", companyID);

        public List<Dictionary<string, object>> Vendor1098Cs(string companyID) => rows("Vendor1098C", companyID);

        public List<Dictionary<string, object>> Vendor1098Ts(string companyID) => rows("Vendor1098T", companyID);

        public List<Dictionary<string, object>> Vendor1099Bs(string companyID, string state) => rows("Vendor1099B", companyID);

        public List<Dictionary<string, object>> Vendor1099Cs(string companyID) => rows("Vendor1099C", companyID);

        public List<Dictionary<string, object>> Vendor1099Divs(string companyID, string state) => rows("Vendor1099Div", companyID);

        public List<Dictionary<string, object>> Vendor1099Ints(string companyID, string state) => rows("Vendor1099Int", companyID);

        public List<Dictionary<string, object>> Vendor1099Ks(string companyID, string state) => rows("Vendor1099K", companyID);

        public List<Dictionary<string, object>> Vendor1099Miscs(string companyID, string state) => rows("Vendor1099Misc", companyID);

        public List<Dictionary<string, object>> Vendor1099Oids(string companyID, string state) => rows("Vendor1099Oid", companyID);

        public List<Dictionary<string, object>> Vendor1099Patrs(string companyID, string state) => rows("Vendor1099Patr", companyID);

        public List<Dictionary<string, object>> Vendor1099Rs(string companyID, string state) => rows("Vendor1099R", companyID);

        public List<Dictionary<string, object>> Vendor1099Ss(string companyID) => rows("Vendor1099S", companyID);

        public byte[] GetXmlFile(string jurisdiction, string type) => DataProviderToXml.DataProviderToXml.ToXml(Data);

        private List<Dictionary<string, object>> rows(string table, string companyID)
        {
            var result = new List<Dictionary<string, object>>();
            if (!Data.Tables.Contains(table))
                return result;
            foreach (DataRow row in Data.Tables[table].Rows)
            {
                if (companyID == null || row["CompanyID"].ToString() == companyID)
                    result.Add(row.Table.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column]));
            }
            return result;
        }
    }
}

namespace Syvetix.EFP.EFPCore
{
    public static class EFPBuilder
    {
        public static BuildResult BuildForSelfSubmit(IDataProvider.IDataProvider dataProvider, string submissionType, int atlasID, DateTime reportingPeriodBeginDate, DateTime reportingPeriodEndDate, SourceWorkspaceType sourceWorkspaceType)
        {
            var data = DataProviderToXml.DataProviderToXml.ToDataSet(dataProvider.GetXmlFile(null, null));
            var result = new BuildResult();
            result.Parameters.Add("SubmissionType=" + submissionType);
            result.Parameters.Add("AtlasID=" + atlasID);
            result.Parameters.Add("ReportingPeriodBeginDate=" + reportingPeriodBeginDate);
            result.Parameters.Add("ReportingPeriodEndDate=" + reportingPeriodEndDate);
            result.Parameters.Add("SourceWorkspaceType=" + sourceWorkspaceType);
            var lines = new List<string>();
            foreach (DataTable table in data.Tables)
            {
                if (table.TableName == "Company")
                    continue;
                foreach (DataRow row in table.Rows)
                    lines.Add(table.TableName + "|" + string.Join("|", row.ItemArray));
                result.Totals.Add(new BuildTotal { TotalName = table.TableName + " Total Vendors", Value = table.Rows.Count });
            }
            if (lines.Count == 0)
                result.Errors.Add("No vendors to file.");
            result.Files.Add(new BuildFile { FileName = "Atlas" + atlasID + ".txt", Contents = string.Join(Environment.NewLine, lines) });
            return result;
        }

        public static void WriteAtlasEFilingXmlFile(AtlasEFiling eFiling, string outputDirectory) => writeXml(eFiling, Path.Combine(outputDirectory, "AtlasEFiling.xml"));

        public static void WriteBuildResultXmlFile(BuildResult result, string outputDirectory) => writeXml(result, Path.Combine(outputDirectory, "BuildResult.xml"));

        public static void WriteFiles(BuildResult result, string outputDirectory)
        {
            foreach (var file in result.Files)
                File.WriteAllText(Path.Combine(outputDirectory, file.FileName), file.Contents);
        }

        public static void WriteErrorsFilesParametersAndTotalsFromNewBuild(BuildResult result, string outputDirectory)
        {
            File.WriteAllLines(Path.Combine(outputDirectory, "Errors.txt"), result.Errors);
            File.WriteAllLines(Path.Combine(outputDirectory, "Files.txt"), result.Files.Select(file => file.FileName));
            File.WriteAllLines(Path.Combine(outputDirectory, "Parameters.txt"), result.Parameters);
            File.WriteAllLines(Path.Combine(outputDirectory, "Totals.txt"), result.Totals.Select(total => total.TotalName + "=" + total.Value));
        }

        private static void writeXml<T>(T value, string path)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}

namespace Syvetix.EFP.Editor
{
    public class PTSEditForm : Form
    {
        public PTSEditForm(string workspace, string jurisdiction, string type, int atlasID, IDataProvider.IDataProvider dataProvider, string friendlyDisplayName, string crmMagMediaType, string crmSubType, bool isThirdParty)
        {
            var copy = new XmlDataProvider.XmlDataProvider(dataProvider.GetXmlFile(jurisdiction, type));
            DataProvider = copy;
            Text = friendlyDisplayName;
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (DataTable table in copy.Data.Tables)
            {
                var page = new TabPage(table.TableName);
                page.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = table });
                tabs.TabPages.Add(page);
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { tabs, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public IDataProvider.IDataProvider DataProvider { get; }
    }
}
