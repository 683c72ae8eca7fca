/*
 * Holds an application's name, version and instance id as strings.
 */
namespace NORBETRA.Portation
{
    public class ApplicationInfoVault
    {
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationInstanceId { get; set; }
    }

}
