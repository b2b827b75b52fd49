/*
 * Serializable settings object carrying one server settings string.
 */
using System;

namespace BB2StatsGrabber
{
	[Serializable]
	public class Config
	{
		public String ServerSettings { get; set; }
	}
}
