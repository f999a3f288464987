namespace Be.Windows.Forms {

	/// <summary>
	/// Provides the byte index and the char position running a search with Find or Replace.
	/// </summary>
	internal struct BytePositionInfo {
		/// <summary>
		/// Character position within the matched text, kept beside the byte index because the two
		/// can differ.
		/// </summary>
		int _characterPosition;
		long _index;

		public BytePositionInfo(long index, int characterPosition) {
			_index = index;
			_characterPosition = characterPosition;
		}

		public int CharacterPosition {
			get { return _characterPosition; }
		}

		public long Index {
			get { return _index; }
		}
	}
}
