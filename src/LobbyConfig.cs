/*
 * Plain lobby entry settings: index, file name, remote flag, background scaling and version. Each
 * is a property over a private field with no checks or logic.
 */
using System;

namespace Engine
{
	public class LobbyConfig
	{
		private int _index;
		public int Index { get { return _index; } set { _index = value; } }

		private string _filename;
		public string Filename { get { return _filename; } set { _filename = value; } }

		private bool _isRemote;
		public bool IsRemote { get { return _isRemote; } set { _isRemote = value; } }

		private bool _scaleBackground;
		public bool ScaleBackground { get { return _scaleBackground; } set { _scaleBackground = value; } }
		
		private int _version;
		public int Version { get { return _version; } set { _version = value; } }
	}
}
