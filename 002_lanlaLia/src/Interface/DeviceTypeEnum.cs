/*
 * Numbers the supported device kinds from 1 to 12, with 0 as Unknown; the explicit values keep
 * each kind's number fixed.
 */
namespace lanlaLia.Interface
{
	public class DeviceTypeEnum
	{
		public enum DeviceType
		{
			Unknown = 0,

			MivatixProjectorRS232 = 1,
			MivatixIFPRS232 = 2,
			MivatixAIOLEDRS232 = 3,
			MivatixAIO163LEDRS232 = 4,
			PJLinkV1 = 5,
			PJLinkV2 = 6,
			PJLinkMivatix = 7,
			CalibreAIOLED = 8,
			HQPro1000 = 9,
			MivatixFPRS232 = 10,
			ViosoAnyStation = 11,
            MivatixCtrlHub = 12,
        }
	}
}
