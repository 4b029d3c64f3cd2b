namespace Lanmeno.Beltaro.Common.Sdk
{
    /// <summary>
    /// Properties and methods relating to web resources.
    /// </summary>
    public static class WebResources
    {
        /// <summary>
        /// Every documentation and site link below is built from this base, so changing it moves
        /// all of them together.
        /// </summary>
        static string BaseSiteUrl => "https://vendor.example/";
        static string BaseDocsGenericUrl => $"{BaseSiteUrl}docs/";
        /// <summary>
        /// Bumping the major version changes every versioned docs, plugin reference and release
        /// notes link at once.
        /// </summary>
        static string BaseDocsVersionedUrl => $"{BaseDocsGenericUrl}6/"; // NOTE: major version number
        static readonly string BasePluginReferenceUrl = $"{BaseDocsVersionedUrl}reference/plugins/";
        /// <summary>
        /// The doubled braces leave a literal {0} for string.Format, so callers must format this
        /// with the release version.
        /// </summary>
        static readonly string BaseBeltaroReleaseNotesUrl = $"{BaseDocsVersionedUrl}releasenotes/beltaro/{{0}}/";

        static readonly string DesignerGoogleAnalyticsQueryString = "utm_source=beltaro6&utm_medium=designer&utm_campaign=help";
        static readonly string ServerGoogleAnalyticsQueryString = "utm_source=beltaro6&utm_medium=server&utm_campaign=help";

        /// <summary>
        /// The question-mark suffix starts a query string and must only follow a path with no query
        /// of its own.
        /// </summary>
        static readonly string DesignerGoogleAnalyticsSuffix = $"?{DesignerGoogleAnalyticsQueryString}";
        /// <summary>
        /// The ampersand form is for links that already carry a query, such as the search and trial
        /// server formats.
        /// </summary>
        static readonly string DesignerGoogleAnalyticsSuffixAdditionalQueryString = $"&{DesignerGoogleAnalyticsQueryString}";
        /// <summary>
        /// Server pages are tagged with a separate medium so their traffic can be told apart from
        /// the Designer's.
        /// </summary>
        static readonly string ServerGoogleAnalyticsSuffix = $"?{ServerGoogleAnalyticsQueryString}";

        /// <summary>
        /// Designer help URL.
        /// </summary>
        public static string HelpUrl = $"{BaseDocsVersionedUrl}getstarted/overview/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Documentation search URL format.
        /// </summary>
        public static string DocsSearchUrlFormat => $"{BaseDocsVersionedUrl}getstarted/overview/?search={{0}}{DesignerGoogleAnalyticsSuffixAdditionalQueryString}";

        /// <summary>
        /// Designer tutorial URL.
        /// </summary>
        public static string TutorialsUrl => $"{BaseDocsGenericUrl}tutorials/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Plugin reference help URL format. The first positional argument is the plugin name (for the last part of the URL).
        /// </summary>
        public static string PluginReferenceHelpUrlFormat => $"{BasePluginReferenceUrl}{{0}}/overview/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Plugin type or function reference help URL format.
        /// The first positional argument is the plugin name, the second is the function category and the third is the type or function name.
        /// </summary>
        public static string PluginTypeOrFunctionReferenceHelpUrlFormat => $"{BasePluginReferenceUrl}{{0}}/content/{{1}}{{2}}/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Plugin release notes URL format.
        /// The first positional argument is the plugin name, the second is the (slugified) version, i.e. "0-1-2".
        /// </summary>
        public static string PluginReleaseNotesUrlFormat => $"{BaseDocsVersionedUrl}releasenotes/plugins/{{0}}/{DesignerGoogleAnalyticsSuffix}#{{1}}";

        /// <summary>
        /// Plugin breaking changes URL format.
        /// The first positional argument is the plugin name.
        /// </summary>
        public static string PluginBreakingChangesUrlFormat => $"{BaseDocsVersionedUrl}releasenotes/plugins/{{0}}_breaking/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Solution dependency (i.e. another solution) release notes URL format.
        /// The first positional argument is the solution name, the second is the (slugified) version, i.e. "0-1-2".
        /// </summary>
        public static string SolutionDependencyReleaseNotesUrlFormat => $"{BaseDocsVersionedUrl}releasenotes/solutiondependencies/{{0}}/{DesignerGoogleAnalyticsSuffix}#{{1}}";

        /// <summary>
        /// Solution dependency (i.e. another solution) breaking changes URL format.
        /// The first positional argument is the solution name.
        /// </summary>
        public static string SolutionDependencyBreakingChangesUrlFormat => $"{BaseDocsVersionedUrl}releasenotes/solutiondependencies/{{0}}_breaking/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Beltaro release notes URL format for use in the Designer.
        /// </summary>
        public static string BeltaroReleaseNotesUrlFormatForDesigner => $"{BaseBeltaroReleaseNotesUrl}{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Gets the URL of the GitHub repository containing Beltaro Solution samples.
        /// </summary>
        public static string SamplesBaseURL => $"https://github.com/example-vendor/samples/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// About server URL.
        /// </summary>
        public static string AboutServerUrl => $"{BaseDocsVersionedUrl}getstarted/concepts/concepts_server/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Server license URL format.
        /// </summary>
        public static string GetServerUrlFormat => $"https://api.vendor.example/customer/v1/gettrialserver?licenseid={{0}}{DesignerGoogleAnalyticsSuffixAdditionalQueryString}";

        /// <summary>
        /// Get started today URL.
        /// </summary>
        public static string GetStartedToday => $"{BaseSiteUrl}get-started-today/{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Community URL.
        /// </summary>
        public static string BaseCommunityURL => $"https://vendor.example/community{DesignerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Sign up for server URL.
        /// </summary>
        public static string ServerSignUpURL => $"{BaseSiteUrl}from-server/signup/{ServerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Renew server license URL.
        /// </summary>
        public static string ServerRenewLicense => $"{BaseSiteUrl}contact/{ServerGoogleAnalyticsSuffix}";

        /// <summary>
        /// Beltaro release note URL format.
        /// </summary>
        public static string BeltaroReleaseNoteUrlFormatForServer => $"{BaseBeltaroReleaseNotesUrl}{ServerGoogleAnalyticsSuffix}";
    }
}
