namespace Obroria.Imaging.IO
{
	using System;
	using System.ComponentModel.Design.Serialization;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Resources;
	using System.Windows.Forms;

	/// <summary>
	/// ipsdama 形式で使用するヘッダ情報を提供します。
	/// </summary>
	[
	DebuggerDisplay("Detail={Detail}, Created={Created}, ThumbNailZoom={ThumbNailZoom}, DefaultUnit={DefaultUnit}, "
		+ "PixelSize={PixelSize}, ExactPixelSize={ExactPixelSize}, "
		+ "Magnification={Magnification}, Offset={Offset}, OffsetAutoCorrection={OffsetAutoCorrection}, "
		+ "Laser={Laser}, Gain={Gain}, ParamsFilename='{ParamsFilename}', "
		+ "FormatFilename='{FormatFilename}', FormatMargins={FormatMargins}, "
		+ "HlCombine={HlCombine}, Channel='{Channel}', "
		+ "MicronMarkPosition={MicronMarkPosition}, MicronMarkWidth={MicronMarkWidth}, "
		+ "MicronMarkColor=0x{MicronMarkColor:X8}, MicronMarkText='{MicronMarkText}', Comment='{Comment}'")
	]
	public class IpInfo : ImageInfo
	{
		/// <summary>
		/// X方向の画素サイズを取得または設定します。
		/// </summary>
		public float PixelWidth
		{
			// The pixel sizes, DefaultUnit, FormatMargins and HlCombine are plain fields. Setting
			// them raises no OnImageInfoChanged, unlike the guarded setters below.
			get => _pixelWidth;
			set => _pixelWidth = value;
		}

		/// <summary>
		/// Y方向の画素サイズを取得または設定します。
		/// </summary>
		public float PixelHeight
		{
			get => _pixelHeight;
			set => _pixelHeight = value;
		}

		/// <summary>
		/// 画素サイズを取得します。
		/// </summary>
		public SizeF PixelSize
		{
			// Built from the two fields on each read. It is read-only, so change PixelWidth and
			// PixelHeight instead.
			get { return new SizeF(PixelWidth, PixelHeight); }
		}

		/// <summary>
		/// X方向の、literal scale で換算した画素サイズを取得または設定します。
		/// </summary>
		public float ExactPixelWidth
		{
			get => _exactPixelWidth;
			set => _exactPixelWidth = value;
		}

		/// <summary>
		/// Y方向の、literal scale で換算した画素サイズを取得または設定します。
		/// </summary>
		public float ExactPixelHeight
		{
			get => _exactPixelHeight;
			set => _exactPixelHeight = value;
		}

		/// <summary>
		/// literal scale で換算した画素サイズを取得します。
		/// </summary>
		public SizeF ExactPixelSize
		{
			// Like PixelSize, this is composed on each read and has no setter of its own.
			get { return new SizeF(ExactPixelWidth, ExactPixelHeight); }
		}

		/// <summary>
		/// 詳細表示にするか否かを取得または設定します。
		/// </summary>
		public bool Detail
		{
			get
			{
				return _detail;
			}
			set
			{
				// The event fires only when the value really changes. Assigning the same value
				// again stays silent.
				if (_detail != value) {
					_detail = value;
					OnImageInfoChanged();
				}
			}
		}
		private bool _detail;

		/// <summary>
		/// 画像情報の追加時刻を取得または設定します。
		/// </summary>
		public DateTime Created
		{
			get
			{
				return _created;
			}
			set
			{
				// DateTime equality compares ticks only, so a change of Kind alone raises no
				// notification.
				if (_created != value) {
					_created = value;
					OnImageInfoChanged();
				}
			}
		}
		private DateTime _created;

		/// <summary>
		/// サムネイル画像の表示倍率を取得または設定します。
		/// </summary>
		public int ThumbNailZoom
		{
			get
			{
				return _thumbNailZoom;
			}
			set
			{
				if (_thumbNailZoom != value) {
					_thumbNailZoom = value;
					OnImageInfoChanged();
				}
			}
		}
		private int _thumbNailZoom;

		/// <summary>
		/// 画素サイズの単位を取得または設定します。
		/// </summary>
		public Metric DefaultUnit
		{
			get => _defaultUnit;
			set => _defaultUnit = value;
		}

		/// <summary>
		/// ズーム倍率を取得または設定します。
		/// </summary>
		public int Magnification
		{
			get
			{
				return _magnification;
			}
			set
			{
				if (_magnification != value) {
					_magnification = value;
					OnImageInfoChanged();
				}
			}
		}
		private int _magnification;

		/// <summary>
		/// 暗状態補正値を取得または設定します。
		/// </summary>
		public int Offset
		{
			get
			{
				return _offset;
			}
			set
			{
				if (_offset != value) {
					_offset = value;
					OnImageInfoChanged();
				}
			}
		}
		private int _offset;

		/// <summary>
		/// 自動暗状態補正の使用の有無を取得または設定します。
		/// </summary>
		public bool OffsetAutoCorrection
		{
			get
			{
				return _offsetAutoCorrection;
			}
			set
			{
				if (_offsetAutoCorrection != value) {
					_offsetAutoCorrection = value;
					OnImageInfoChanged();
				}
			}
		}
		private bool _offsetAutoCorrection;

		/// <summary>
		/// レーザー出力を取得または設定します。
		/// </summary>
		public int Laser
		{
			get
			{
				return _laser;
			}
			set
			{
				if (_laser != value) {
					_laser = value;
					OnImageInfoChanged();
				}
			}
		}
		private int _laser;

		/// <summary>
		/// 受光感度を取得または設定します。
		/// </summary>
		public int Gain
		{
			get
			{
				return _gain;
			}
			set
			{
				if (_gain != value) {
					_gain = value;
					OnImageInfoChanged();
				}
			}
		}
		private int _gain;

		/// <summary>
		/// スキャンパラメータのファイル名を取得または設定します。
		/// </summary>
		public string ParamsFilename
		{
			get
			{
				return _paramsFilename;
			}
			set
			{
				// String comparison here is by value, so assigning an equal string from another
				// instance raises no event. The same holds for the other string properties.
				if (_paramsFilename != value) {
					_paramsFilename = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _paramsFilename;

		/// <summary>
		/// フォーマットの余白を取得または設定します。
		/// </summary>
		public Padding FormatMargins
		{
			get => _formatMargins;
			set => _formatMargins = value;
		}

		/// <summary>
		/// 帳票フォーマットのファイル名を取得または設定します。
		/// </summary>
		public string FormatFilename
		{
			get
			{
				return _formatFilename;
			}
			set
			{
				if (_formatFilename != value) {
					_formatFilename = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _formatFilename;

		/// <summary>
		/// チャンネルの種類名を取得または設定します。
		/// </summary>
		public string Channel
		{
			get
			{
				return _channel;
			}
			set
			{
				if (_channel != value) {
					_channel = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _channel;

		/// <summary>
		/// 結合後の画像の原点の補正の要不要を取得または設定します。
		/// </summary>
		public bool HlCombine
		{
			get => _hlCombine;
			set => _hlCombine = value;
		}

		/// <summary>
		/// ミクロンマークの開始座標 (ピクセル単位) を取得または設定します。
		/// </summary>
		public Point MicronMarkPosition
		{
			get
			{
				return _micronMarkPosition;
			}
			set
			{
				if (_micronMarkPosition != value) {
					_micronMarkPosition = value;
					OnImageInfoChanged();
				}
			}
		}
		private Point _micronMarkPosition;

		/// <summary>
		/// ミクロンマークの長さ (ピクセル単位) を取得または設定します。
		/// </summary>
		public int MicronMarkWidth
		{
			get
			{
				return _micronMarkWidth;
			}
			set
			{
				if (_micronMarkWidth != value) {
					_micronMarkWidth = value;
					OnImageInfoChanged();
				}
			}
		}
		private int _micronMarkWidth;

		/// <summary>
		/// ミクロンマークの色を取得または設定します。
		/// </summary>
		public uint MicronMarkColor
		{
			get
			{
				return _micronMarkColor;
			}
			set
			{
				// The colour is kept as a raw uint. The debugger display shows it as 8 hex digits,
				// and nothing here checks its layout.
				if (_micronMarkColor != value) {
					_micronMarkColor = value;
					OnImageInfoChanged();
				}
			}
		}
		private uint _micronMarkColor;

		/// <summary>
		/// ミクロンマークの寸法を表すテキストを取得または設定します。
		/// </summary>
		public string MicronMarkText
		{
			get
			{
				return _micronMarkText;
			}
			set
			{
				if (_micronMarkText != value) {
					_micronMarkText = value;
					OnImageInfoChanged();
				}
			}
		}
		private string _micronMarkText;

		/// <summary>
		/// ユーザコメントを取得または設定します。
		/// </summary>
		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				if (_comment != value) {
					_comment = value;
					OnImageInfoChanged();
				}
			}
		}
		/// <summary>
		/// Comment starts as an empty string, while the other strings here start as null. Setting
		/// null later therefore counts as a change and raises the event.
		/// </summary>
		private string _comment = "";

		#region フィールド宣言

		private float _pixelWidth;
		private float _pixelHeight;
		private float _exactPixelWidth;
		private float _exactPixelHeight;
		private Metric _defaultUnit;
		private Padding _formatMargins;
		private bool _hlCombine;
		#endregion フィールド宣言

	} // of class
}
