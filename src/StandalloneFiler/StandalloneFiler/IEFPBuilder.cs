/*
 * The contract a filer builder fulfils: it says whether it handles a filing, then builds it either
 * directly or after an interactive edit whose results are kept in a cache directory.
 */
using Syvetix.EFP;
using Syvetix.EFP.Core;
using Syvetix.EFP.IDataProvider;
using Syvetix.EFP.IEFPBuilder;

namespace StandAloneFiler.IEFPBuilder
{
    public interface IEFPBuilder
    {
        BuildResult Build(AtlasEFiling eFiling, IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory);

        BuildResult EditAndBuild(AtlasEFiling eFiling, IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory, string editorCacheDirectory, bool isThirdParty);

        bool ClaimResponsibility(AtlasEFiling eFiling);
    }
}
