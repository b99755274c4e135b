namespace Obroria.Imaging.IO
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>
	/// Every name in this string must match a property. Only the debugger view depends on it.
	/// </summary>
	[DebuggerDisplay("ResolutionUnit={ResolutionUnit}, ScannerManufacturer='{ScannerManufacturer}', ScannerModel='{ScannerModel}', ComputerName='{ComputerName}', Software='{Software}', "
			+ "Artist='{Artist}', Copyright='{Copyright}', DateTime={DateTime}, DocumentName='{DocumentName}', PageName='{PageName}', PageNo={PageNo}, PageCount={PageCount}, ImageDescription='{ImageDescription}'")]
	public class TiffInfo : ImageInfo
	{
		public TiffResolutionUnit ResolutionUnit
		{
			get
			{
				return _resolutionUnit;
			}
			set
			{
				if (_resolutionUnit != value)
				{
					_resolutionUnit = value;
					OnImageInfoChanged();
				}
			}
		}
		/// <summary>
		/// This default makes both per-inch resolutions 0 until a real unit is set.
		/// </summary>
		private TiffResolutionUnit _resolutionUnit = TiffResolutionUnit.NoAbsoluteUnit;

		public override float HorizontalResolutionPerInch => ToInch(HorizontalResolution, ResolutionUnit);

		public override float VerticalResolutionPerInch => ToInch(VerticalResolution, ResolutionUnit);

		protected float ToInch(float value, TiffResolutionUnit unit)
		{
			// NoAbsoluteUnit and any unlisted unit give 0, so callers should read 0 as "no
			// physical resolution".
			switch (unit) {
			case TiffResolutionUnit.NoAbsoluteUnit:
				return 0;
			case TiffResolutionUnit.Inch:
				return value;
			case TiffResolutionUnit.Centimeter:
				return value * 2.54f;
			default:
				return 0;
			}
		}

		/// <summary>
		/// スキャナのメーカー名を取得または設定します。
		/// </summary>
		public string ScannerManufacturer
		{
			get
			{
				return _scannerManufacturer;
			}
			set
			{
				if (_scannerManufacturer != value)
				{
					_scannerManufacturer = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _scannerManufacturer;

		/// <summary>
		/// スキャナの型名を取得または設定します。
		/// </summary>
		public string ScannerModel
		{
			get
			{
				return _scannerModel;
			}
			set
			{
				if (_scannerModel != value)
				{
					_scannerModel = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _scannerModel;

		/// <summary>
		/// コンピュータ名を取得・設定する。
		/// </summary>
		public string ComputerName
		{
			get
			{
				return _computerName;
			}
			set
			{
				if (_computerName != value)
				{
					_computerName = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _computerName;

		/// <summary>
		/// ソフトウェア名を取得または設定します。
		/// </summary>
		public string Software
		{
			get
			{
				return _software;
			}
			set
			{
				if (_software != value)
				{
					_software = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _software;

		/// <summary>
		/// 作成者を取得または設定します。
		/// </summary>
		public string Artist
		{
			get
			{
				return _artist;
			}
			set
			{
				if (_artist != value)
				{
					_artist = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _artist;

		/// <summary>
		/// 著作権を取得または設定します。
		/// </summary>
		public string Copyright
		{
			get
			{
				return _copyright;
			}
			set
			{
				if (_copyright != value)
				{
					_copyright = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _copyright;

		/// <summary>
		/// TIFF ヘッダのタイムスタンプを取得または設定します。
		/// </summary>
		public DateTime DateTime
		{
			get
			{
				return _dateTime;
			}
			set
			{
				if (_dateTime != value)
				{
					_dateTime = value;
					OnImageInfoChanged();
				}
			}
		}
		/// <summary>
		/// MinValue stands for "no timestamp".
		/// </summary>
		private DateTime _dateTime = DateTime.MinValue;

		/// <summary>
		/// ファイル名を取得または設定します。
		/// </summary>
		public string DocumentName
		{
			get
			{
				return _documentName;
			}
			set
			{
				if (_documentName != value)
				{
					_documentName = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _documentName;

		/// <summary>
		/// 画像ページ名を取得または設定します。
		/// </summary>
		public string PageName
		{
			get
			{
				return _pageName;
			}
			set
			{
				if (_pageName != value)
				{
					_pageName = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _pageName;

		/// <summary>
		/// 画像ページ番号を取得または設定します。
		/// </summary>
		public int PageNo
		{
			get
			{
				return _pageNo;
			}
			set
			{
				if (_pageNo != value)
				{
					_pageNo = value;
					OnImageInfoChanged();
				}
			}
		}
		/// <summary>
		/// -1 stands for "no page number". PageCount uses the same rule.
		/// </summary>
		private int _pageNo = -1;

		/// <summary>
		/// 画像ページ数を取得または設定します。
		/// </summary>
		public int PageCount
		{
			get
			{
				return _pageCount;
			}
			set
			{
				if (_pageCount != value)
				{
					_pageCount = value;
					OnImageInfoChanged();
				}
			}
		}
		private int _pageCount = -1;

		/// <summary>
		/// イメージの説明を取得または設定します。
		/// </summary>
		public string ImageDescription
		{
			get
			{
				return _imageDescription;
			}
			set
			{
				if (_imageDescription != value)
				{
					_imageDescription = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _imageDescription;

		/// <summary>
		/// ベンダー ID をキーにベンダー独自情報を追加・置換し、 <see cref="OnImageInfoChanged" /> を発生させます。
		/// </summary>
		/// <param name="tagId">Identifier of the TIFF tag.</param>
		/// <param name="value">タグの値。</param>
		public void AddPrivateTag(int tagId, String value)
		{
			// Only private TIFF tags from 0x8000 (32768) upward are accepted. 32767 and every
			// negative id throw.
			if (tagId < 0x8000)
				throw new ArgumentException("tagId outside private tag range (have to be greater than 32767)");

			// Dictionary.Add throws on an existing tagId, so a repeated id fails before the change
			// event. RemovePrivateTag must come first to replace a value.
			_privateTags.Add(tagId, value);
			OnImageInfoChanged();
		}

		/// <summary>
		/// ベンダー ID をキーにベンダー独自情報を削除し、 <see cref="OnImageInfoChanged" /> を発生させます。
		/// </summary>
		/// <param name="tagId">Identifier of the TIFF tag.</param>
		public void RemovePrivateTag(int tagId)
		{
			// Removing an id that is not present does nothing, but the change event still fires.
			_privateTags.Remove(tagId);
			OnImageInfoChanged();
		}

		/// <summary>
		/// ベンダー独自情報をクリアし、 <see cref="OnImageInfoChanged" /> を発生させます。
		/// </summary>
		public void ClearPrivateTags()
		{
			// Raises the change event even when there were no tags.
			_privateTags.Clear();
			OnImageInfoChanged();
		}

		/// <summary>
		/// ベンダー ID をキーにベンダー独自情報を取得します。
		/// </summary>
		/// <param name="tagId">Identifier of the TIFF tag.</param>
		/// <returns>タグの値を返します。</returns>
		public string GetPrivateTag(int tagId)
		{
			// Returns null both for a missing id and for a stored null value.
			return _privateTags.ContainsKey(tagId) ? _privateTags[tagId] : null;
		}

		/// <summary>
		/// Gets the list of private tag identifiers.
		/// </summary>
		public Dictionary<int, string>.KeyCollection GetPrivateTagIds()
		{
			// Keys is never null. An empty set returns null, so callers must check for null before
			// enumerating. A non-empty result is a live view that follows later adds and removes.
			return ((_privateTags.Keys == null) || (_privateTags.Keys.Count <= 0)) ? null : _privateTags.Keys;
		}

		private Dictionary<int, String> _privateTags = new Dictionary<int, String>();

		#region フィールド宣言

		/// <summary>
		/// Defines the number of rows in each image strip.
		/// </summary>
		internal int RowsPerStrip { get => _rowsPerStrip; set => _rowsPerStrip = value; }

		/// <summary>
		/// Counts the number of strips in the image.
		/// </summary>
		internal uint StripCount { get => _stripCount; set => _stripCount = value; }

		/// <summary>
		/// Represents the offsets to image strips in the TIFF stream.
		/// </summary>
		internal int[] StripOffsets { get => _stripOffsets; set => _stripOffsets = value; }

		/// <summary>
		/// Represents the size (in bytes) of each image strip.
		/// </summary>
		internal int[] StripByteCounts { get => _stripByteCounts; set => _stripByteCounts = value; }

		/// <summary>
		/// Specifies the compression scheme used on the image.
		/// </summary>
		internal TiffCompression Compression { get => _compression; set => _compression = value; }

		private int _rowsPerStrip;
		private uint _stripCount;
		private int[] _stripOffsets;
		private int[] _stripByteCounts;
		private TiffCompression _compression;

		#endregion フィールド宣言

	} // of class
}
