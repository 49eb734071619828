/*
 * Exercises EFPStandardBuilder with xUnit: a plain Build of a filing, the editor round trip
 * through EditAndBuild, saving and reloading edited data, and which Atlas IDs the builder claims.
 * Every test reads data.xml from the working directory. newDirectory gives each test its own fresh
 * temp folder, and filing builds the AtlasEFiling with Atlas ID 7. The editor test runs a Windows
 * Forms timer that answers the modal windows the builder opens, so EditAndBuild can return without
 * a person.
 */
using Syvetix.EFP;
using Syvetix.EFP.Editor;
using Syvetix.EFP.XmlDataProvider;
using Syvetix.StandAloneFiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace StandalloneFiler.Tests
{
    public class EFPStandardBuilderTests
    {
        /// <summary>
        /// Only the case of a 1099 filing whose indicator text is exactly "true" expects the
        /// corrected wording. A "yes" indicator, or a W-2 filing with "true", expects "Total
        /// Vendors".
        /// </summary>
        [Theory]
        [InlineData("1099", "true", "Total Corrected Vendors")]
        [InlineData("1099", "yes", "Total Vendors")]
        [InlineData("W-2", "true", "Total Vendors")]
        public void Build_RenamesTotalsOnlyForACorrectedVendorOfA1099Or1098Filing(string crmMagMediaType, string indicator, string totalText)
        {
            var output = newDirectory();
            // A file left in the output folder beforehand lets the test check that Build removes
            // what was there already.
            File.WriteAllText(Path.Combine(output, "old.txt"), "");
            var steps = new List<int>();
            // The replacement works on the raw XML text, so every element whose whole value is
            // "true" takes the indicator instead.
            var data = new XmlDataProvider(Encoding.UTF8.GetBytes(File.ReadAllText("data.xml").Replace(">true<", ">" + indicator + "<")));

            new EFPStandardBuilder().Build(filing(crmMagMediaType), data, (step, count) => steps.Add(step), output);

            // The callback is expected to report steps 2, 3 and 4 in that order; the count
            // argument is ignored.
            Assert.Equal(new[] { 2, 3, 4 }, steps);
            Assert.False(File.Exists(Path.Combine(output, "old.txt")));
            Assert.Equal(new[] { "Vendor1099Misc " + totalText + "=2", "Vendor1098 " + totalText + "=1" }, File.ReadAllLines(Path.Combine(output, "Totals.txt")));
        }

        /// <summary>
        /// The cases are: no saved edits and editor OK builds the editor's uncorrected data; no
        /// saved edits and Cancel builds the original, still-corrected data; saved edits and Cancel
        /// builds the saved, uncorrected data.
        /// </summary>
        [Theory]
        [InlineData(false, DialogResult.OK, "Total Vendors")]
        [InlineData(false, DialogResult.Cancel, "Total Corrected Vendors")]
        [InlineData(true, DialogResult.Cancel, "Total Vendors")]
        public void EditAndBuild_BuildsTheDataThatTheAnswersChoose(bool savedEdits, DialogResult editorAnswer, string totalText)
        {
            var cache = newDirectory();
            // Writing an uncorrected copy as edited.out.xml in the cache stands for edits kept
            // from an earlier editing session.
            if (savedEdits)
                EFPStandardBuilder.SaveDataProviderToDisk(uncorrected(new XmlDataProvider(File.ReadAllBytes("data.xml"))), null, null, Path.Combine(cache, "edited.out.xml"));
            // A Windows Forms timer ticks on the message loop that the modal dialog runs, so its
            // handler can reach and close the open forms.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The forms are copied to a list first, because setting DialogResult can close a
                // form and change OpenForms during the loop.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var editor = form as PTSEditForm;
                    if (editor != null)
                    {
                        // Stopping once the editor is seen means it is answered only once; any
                        // other form is answered Yes on every tick until then.
                        timer.Stop();
                        // The editor's own data copy is changed before it closes, so OK shows
                        // whether the builder uses the edited data.
                        uncorrected((XmlDataProvider)editor.DataProvider);
                    }
                    form.DialogResult = editor != null ? editorAnswer : DialogResult.Yes;
                }
            };
            timer.Start();

            var result = new EFPStandardBuilder().EditAndBuild(filing("1099"), new XmlDataProvider(File.ReadAllBytes("data.xml")), (step, count) => { }, newDirectory(), cache, false);

            Assert.Equal("Vendor1099Misc " + totalText, result.Totals[0].TotalName);
        }

        [Fact]
        public void SaveThenLoad_GivesTheDataBack_AndAMissingFileLoadsAsNull()
        {
            // The cache subfolder does not exist yet, so the save is expected to create it.
            var path = Path.Combine(newDirectory(), "cache", "edited.out.xml");
            var data = new XmlDataProvider(File.ReadAllBytes("data.xml"));

            EFPStandardBuilder.SaveDataProviderToDisk(data, null, null, path);

            Assert.Equal(data.GetXmlFile(null, null), EFPStandardBuilder.LoadDataProviderFromDisk(null, null, path).GetXmlFile(null, null));
            // A missing file is expected to load as null rather than throw.
            Assert.Null(EFPStandardBuilder.LoadDataProviderFromDisk(null, null, path + ".missing"));
        }

        [Theory]
        [InlineData(5, false)]
        [InlineData(12, false)]
        [InlineData(7, true)]
        public void ClaimResponsibility_IsFalseOnlyForAtlasIDs5And12(int atlasID, bool claimed)
        {
            Assert.Equal(claimed, new EFPStandardBuilder().ClaimResponsibility(new AtlasEFiling { AtlasID = atlasID }));
        }

        /// <summary>
        /// Changes the second Vendor1099Misc row in place and returns the same provider so that
        /// calls can be chained.
        /// </summary>
        private static XmlDataProvider uncorrected(XmlDataProvider data)
        {
            data.Data.Tables["Vendor1099Misc"].Rows[1]["Corrected1099Indicator"] = "false";
            return data;
        }

        /// <summary>
        /// Atlas ID 7 is one the claim test expects the builder to accept.
        /// </summary>
        private static AtlasEFiling filing(string crmMagMediaType) => new AtlasEFiling { AtlasID = 7, SubmissionType = "Original", CrmMagMediaType = crmMagMediaType, Jurisdiction = "Federal", Type = "1099" };

        /// <summary>
        /// A random folder name keeps runs and tests from sharing output.
        /// </summary>
        private static string newDirectory() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }
}
