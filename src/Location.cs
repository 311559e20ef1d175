/*
 * Sensor status values; Disabled is zero, the default.
 */
namespace Location
{
	public enum SensorStatus
	{
		Disabled,
		Ready,
		Initializing,
		NoData,
	}
} // namespace Location
