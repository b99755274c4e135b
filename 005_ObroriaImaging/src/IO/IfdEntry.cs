/*
 * Defines the shared header of a 12-byte TIFF IFD entry. Subclasses supply the value bytes through
 * GetBytes, while the base class holds the tag, field type and count and packs all of them
 * together in Data. Byte order comes from the BitConverter2 passed to the constructor, which Data
 * reaches through the protected BitConverter property. SetOffsetBase is an empty hook that
 * subclasses may override to adjust offsets to values stored outside the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obroria.IO;

namespace Obroria.Imaging.IO
{
    /// <summary>
    /// 指定されたフィールドタグとフィールドタイプを持つIFDエントリの基本クラスです。
    /// </summary>
    public abstract class IfdEntry
    {
        #region フィールド

        /// <summary>
        /// バイトオーダーの変換を行います。
        /// </summary>
        public readonly BitConverter2 Converter;

        /// <summary>
        /// Set only in the constructor and exposed read-only, so an entry's header cannot change
        /// after creation.
        /// </summary>
        private TiffTag _tag; // フィールド属性。
        private TiffFieldType _type; // フィールドタイプ。
        private int _count; // データの個数。

        #endregion フィールド

        #region コンストラクタ

        /// <summary>
        /// フィールドタグ、フィールドタイプ、個数、バイトオーダーを指定して、IfdEntryクラスの新しいインスタンスを生成します。
        /// </summary>
        /// <param name="tag">フィールド属性。</param>
        /// <param name="type">フィールドタイプ。</param>
        /// <param name="count">データの個数。</param>
        /// <param name="converter">バイトオーダーの変換。</param>
        protected IfdEntry(TiffTag tag, TiffFieldType type, int count, BitConverter2 converter)
        {
            // No argument is checked here; a null converter only fails later, when Data is read.
            this._tag = tag;
            this._type = type;
            this._count = count;
            this.Converter = converter;
        }

        #endregion コンストラクタ

        #region プロパティ

        /// <summary>
        /// フィールド属性を取得します。
        /// </summary>
        public TiffTag Tag { get { return this._tag; } }

        /// <summary>
        /// フィールドタイプを取得します。
        /// </summary>
        public TiffFieldType Type { get { return this._type; } }

        /// <summary>
        /// データの個数を取得します。
        /// </summary>
        public int Count { get { return this._count; } }

        /// <summary>
        /// IFDエントリのデータを取得します。
        /// </summary>
        public byte[] Data
        {
            get
            {
                // Layout: tag in bytes 0–1, type in 2–3, count in 4–7, value in 8–11.
                var data = new byte[12]; // 全体のエントリデータを定義。

                // Inside this class BitConverter resolves to the protected property rather than
                // System.BitConverter, so each field is written in the converter's byte order.
                BitConverter.GetBytes((ushort)this.Tag).CopyTo(data, 0); // Tagをセット。
                BitConverter.GetBytes((ushort)this.Type).CopyTo(data, 2); // Typeをセット。
                BitConverter.GetBytes(this.Count).CopyTo(data, 4); // Countをセット。
                // GetBytes must return at most 4 bytes, or CopyTo at offset 8 throws
                // ArgumentException; a shorter result leaves the remaining bytes zero.
                this.GetBytes().CopyTo(data, 8); // Valueをセット。

                // A new array is built on every read of Data.
                return data;
            }
        }

        /// <summary>
        /// バイトコンバータオブジェクトを取得します。
        /// </summary>
        protected BitConverter2 BitConverter { get { return this.Converter; } }

        #endregion プロパティ

        #region LongValueへのオフセット修正

        /// <summary>
        /// LongDataをロードした時の有効なベースオフセットを指定して、LongValueへのオフセット値を修正します。
        /// </summary>
        /// <param name="valueOffset">LongDataをロードした時の有効なベースオフセット値。</param>
        /// <param name="stripOffsets">修正する各ストリップイメージデータのオフセット配列。</param>
        /// <param name="stripByteCounts">修正するストリップのデータサイズの配列。</param>
        public virtual void SetOffsetBase(long valueOffset, int[] stripOffsets, int[] stripByteCounts)
        {
            // 何もしない。
        }

        #endregion LongValueへのオフセット修正

        #region データの取得

        /// <summary>
        /// IFDエントリの8バイトに該当するデータを取得します。
        /// </summary>
        /// <returns>IFDエントリの8バイトに該当するデータ。</returns>
        protected abstract byte[] GetBytes();

        #endregion データの取得
    }
}
