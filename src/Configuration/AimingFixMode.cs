/*
 * Lists the three choices the aiming setting accepts, each with a display label.
 */
using System.ComponentModel;

namespace ZenraVo.Configuration {
	// The options of the aiming fix setting.
	internal enum AimingFixMode {
		/// <summary>
		/// ModConfig binds this member as the default.
		/// </summary>
		[Description("Ray correction")]
		RayCorrection,

		[Description("Body correction")]
		BodyCorrection,

		[Description("Off")]
		Off
	}
}
