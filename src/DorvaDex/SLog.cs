using UnityEngine;

namespace DorvaDex
{
	// A list of channels (as nested types), each one of which will have its own log level and its own distinguishable prefix of log messages.
	public class SLog
	{
		/// <summary>
		/// Each channel passes its own type to _Log, so each gets separate static members and its
		/// class name as the message prefix, e.g. "[Network]".
		/// </summary>
		public class Assets		: _Log<Assets>		{}
		public class Default	: _Log<Default>		{}
		public class Manager	: _Log<Manager>		{}
		public class Network 	: _Log<Network>		{}
		public class Performance: _Log<Performance>	{}
		public class SynInternal: _Log<SynInternal>	{}
		public class Unity		: _Log<Unity>		{}
		public class Steam		: _Log<Steam>		{}
		public class Achievement: _Log<Achievement>	{}
		public class Unknown	: _Log<Unknown>		{}
		public class Combat 	: _Log<Combat>		{}
		public class Purchasing : _Log<Purchasing>	{}
		public class Sprite		: _Log<Sprite>		{}
		public class Data		: _Log<Data>		{}

		/// <summary>
		/// A warning on the Default channel.
		/// </summary>
		public static void Warn( string msg ) { Default.Warn( msg ); }
	}
}
