/*
 * Temperature check settings for a site.
 */
namespace ServiceDefinitions.Server
{
    public class TemperatureAccessSettings
    {
        public bool IsActive { get; set; }
        public double? MaxTemp { get; set; }
        public bool IsMandatory { get; set; }

        public TemperatureAccessSettings() { }
        /// <summary>
        /// IsActive follows whether a maximum is given, and a null isMandatory means not mandatory.
        /// For example, (37.5, null) gives active, max 37.5, not mandatory.
        /// </summary>
        public TemperatureAccessSettings(double? maxTemp, bool? isMandatory)
        {
            MaxTemp = maxTemp;
            IsActive = maxTemp.HasValue;
            IsMandatory = isMandatory ?? false;
        }
    }
}
