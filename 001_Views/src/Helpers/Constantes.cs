/*
 * Holds fixed values as static read-only properties; only the base URL can vary, taken from an
 * environment variable.
 */
namespace SELDERIA.Helpers
{
    public class Constantes
    {
        #region Variables
        public Constantes()
        {

        }
        /// <summary>
        /// The literal host is used only when SELDERIA_URLBASE is absent from the environment.
        /// </summary>
        public static string UrlBase { get; } = System.Environment.GetEnvironmentVariable("SELDERIA_URLBASE") ?? "https://hr-portal.example";
        public static string ServicePrefix { get; } = "/api";
        public static string TokenType { get; } = "bearer";
        public static string CodPrograma { get; } = "102";
        public static string UrlVideos { get; } = "https://www.youtube.com/@SELDERIAdelPeru/videos";
        #endregion
    }
}
