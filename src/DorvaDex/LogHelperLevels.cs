using System;
using System.Collections.Generic;

namespace DorvaDex
{
	// The per-channel half of LogHelper: the level set for each SLog channel.
	public partial class LogHelper
	{
		private static readonly Dictionary<Type, LogLevel> channelLogLevels = new Dictionary<Type, LogLevel>();

		public static void ChannelLogLevel( Type channel, LogLevel level )
		{
			channelLogLevels[ channel ] = level;
		}
	}
}
