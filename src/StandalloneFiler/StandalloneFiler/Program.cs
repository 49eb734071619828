/*
 * Command-line entry point. It reads an AtlasEFiling serialized as XML from the first argument and
 * stops unless EFPStandardBuilder claims it. It then loads the data XML from the second argument
 * and creates the output folder. It runs Build, or EditAndBuild when a fourth argument names an
 * editor cache folder, and finally prints progress and every resulting total.
 */
using Syvetix.EFP;
using Syvetix.EFP.IEFPBuilder;
using Syvetix.EFP.XmlDataProvider;
using StandAloneFiler.IEFPBuilder;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Syvetix.StandAloneFiler
{
    static class Program
    {
        /// <summary>
        /// The edit path opens Windows Forms windows, which need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("StandalloneFiler.exe <filing.xml> <data.xml> <outputDirectory> [<editorCacheDirectory>]");
                return;
            }
            AtlasEFiling eFiling;
            using (var stream = File.OpenRead(args[0]))
            {
                eFiling = (AtlasEFiling)new XmlSerializer(typeof(AtlasEFiling)).Deserialize(stream);
            }
            IEFPBuilder builder = new EFPStandardBuilder();
            if (!builder.ClaimResponsibility(eFiling))
            {
                Console.WriteLine("The standard builder does not build Atlas ID " + eFiling.AtlasID + ".");
                return;
            }
            var dataProvider = new XmlDataProvider(File.ReadAllBytes(args[1]));
            // CreateDirectory does nothing when the folder already exists, so reruns into the same
            // folder work.
            Directory.CreateDirectory(args[2]);
            FilingInfoDelegate callback = (step, steps) => Console.WriteLine("Step " + step + " of " + steps);
            // The third-party flag is always passed as false from the command line.
            var result = args.Length > 3
                ? builder.EditAndBuild(eFiling, dataProvider, callback, args[2], args[3], false)
                : builder.Build(eFiling, dataProvider, callback, args[2]);
            foreach (var total in result.Totals)
                Console.WriteLine(total.TotalName + ": " + total.Value);
        }
    }
}
