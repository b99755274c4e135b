/*
 * Renders the scanner's display pages as 16-bit RGB565 bitmaps and hands them to _Device, either
 * as stored pages shown later by id (SetDisplayPage, then DisplayPage) or as direct on-screen
 * overlays (DisplayOnScreen). CreateMemoryPage is the base builder: it loads a raw screen file and
 * draws a headline, two body texts and a footline into fixed sections. SaveMemoryPage and
 * CreateIpResetPage wrap it and save the result. CreateAndDownloadPatientDataScreens builds a
 * header strip from the line arrays returned by LineOrganisation and LinePatient, keeps it in
 * _DataSectionBitmap, and stamps it onto four connection-lost pages. That strip must exist before
 * DisplayPatientData can show its page.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;

using Obroria.Api.DentalScanner741;

using DentalScannerWrapper.Resources;
using log4net;
using log4net.Config;

using BitMiracle.LibTiff.Classic;

namespace DentalScannerWrapper
{
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        /// <summary>
        /// Draws "title:value" rows into source in two columns and optionally shows the result on
        /// screen. A first pass finds the width of the widest bold title to place the value column.
        /// A second pass draws each non-null string into row rectangles that are also stored in
        /// InfoDataTitleTextSections and InfoDataContentTextSections.
        /// </summary>
        private void DisplayInfoData(ref Bitmap source, int destPage, string[] strings, int contentCount, bool bDisplayOnScreen)
        {
            Graphics g = Graphics.FromImage(source);

            int fontHeight = 18;

            Font boldFont = new Font(fontFamily, fontHeight, FontStyle.Bold, GraphicsUnit.Pixel);
            Font regularFont = new Font(fontFamily, fontHeight, FontStyle.Regular, GraphicsUnit.Pixel);

            int pos = 0;

            // compute the location of text lines of data part of the info page.
            int yDataSectionPos = 50;
            // The rows share 172 pixels below y = 50. For contentCount 4: 172 / 5 = 34 pixels per
            // row, the first row starts at 50 + 34 - 9 = 75, and the rows after it start at 109,
            // 143 and 177.
            int dataSectionHeight = 172 / (contentCount + 1);
            yDataSectionPos += dataSectionHeight - fontHeight / 2;

            // x is the title column. The value column x2 starts at 110 and only moves right, to 5
            // pixels past the end of the widest title.
            int x = 36;
            int x2 = 110;

            int count = 0;
            foreach (string item in strings)
            {
                if (item == null)
                    continue;

                // The text is split just after the first colon. "ID:42" gives index 3, bold "ID:"
                // and regular "42". "Title:" keeps the whole string as bold with an empty value. A
                // string with no colon gives index 0, an empty bold part and the whole string as
                // regular text.
                int index = item.IndexOf(':') + 1;
                string sBold = item.Length == index ? item : item.Remove(index);
                string sRegular = item.Remove(0, index);

                // Only strings that contain a colon have a title, so only they can widen the value
                // column.
                if (index > 0) // adjust x2 to the longest title measured
                {
                    SizeF s = g.MeasureString(sBold, boldFont);
                    int titleWidth = (int)s.Width;
                    if (x2 < x + titleWidth + 5)
                    {
                        x2 = x + titleWidth + 5;
                    }
                }
                count++;
            }

            // One rectangle pair is built per expected line. Drawing below indexes these
            // rectangles by the count of non-null strings, so the number of non-null entries has
            // to match contentCount.
            InfoDataTitleTextSections = new Rectangle[contentCount];
            InfoDataContentTextSections = new Rectangle[contentCount];
            pos = 0;
            for (pos = 0; pos < contentCount; pos++)
            {
                int yLocation = yDataSectionPos + pos * dataSectionHeight;
                InfoDataTitleTextSections[pos] = new Rectangle(x, yLocation, 360, dataSectionHeight);
                InfoDataContentTextSections[pos] = new Rectangle(x2, yLocation, 360, dataSectionHeight);
            }

            count = 0;
            foreach (string item in strings)
            {
                if (item == null)
                    continue;

                _log.Debug("DisplayInfoData: line='" + item + "'");

                int index = item.IndexOf(':') + 1;
                string sBold = item.Length == index ? item : item.Remove(index);
                string sRegular = item.Remove(0, index);

                // Titled lines put an orange title in the left column and a light value in the
                // right column. Lines without a colon only fill the value column.
                if (index > 0)
                {
                    g.DrawString(sBold, boldFont, Brushes.Orange, InfoDataTitleTextSections[count]);
                    g.DrawString(sRegular, regularFont, Brushes.WhiteSmoke, InfoDataContentTextSections[count]);
                }
                else
                {
                    g.DrawString(sRegular, regularFont, Brushes.WhiteSmoke, InfoDataContentTextSections[count]);
                }
                count++;
            }

            g.Dispose();


            // CreateIpResetPage passes false here, so that page is only drawn and saved, never
            // shown directly.
            if (bDisplayOnScreen)
            {
                _log.Debug("DisplayOnScreen(new Point(0, 0), _scannerScreenBody)");
                DisplayOnScreen(new Point(0, 0), source);
            }
        }

        /// <summary>
        /// Builds the header strip with practice and patient data, downloads it as the headline
        /// page, then builds four connection-lost pages with that strip copied to their top-left
        /// corner. Each of these pages is downloaded and also saved as DisplayMemoryPage_&lt;page
        /// id&gt;.xio. Any exception is logged and stops the remaining steps.
        /// </summary>
        private void CreateAndDownloadPatientDataScreens()
        {
            try
            {
                _log.Debug("CreateAndDownloadPatientDataScreens(): Create and downloads screens with patient specific info to the scanner.");
                // The strip spans the full display width from the praxis section's Y down through
                // the patient and separator sections. Its height is the sum of their three
                // heights.
                Rectangle rectSection = this.PraxisDataSection;
                rectSection.X = 0;
                rectSection.Width = DisplaySize.Width;
                rectSection.Height = this.PraxisDataSection.Height + this.PatientDataSection.Height + this.SeparatorSection.Height;

                string sourceFile = CentralPluginDirectory + this._ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenOffsetHeadPatient + ".xio";
                Bitmap memPageBMP = BitmapFromFile(sourceFile);
                // The page 9 background is converted to RGB565 first. The strip is then cut from
                // that converted copy, so _DataSectionBitmap has the same pixel format.
                Bitmap convertedPageBMP = memPageBMP.Clone(new Rectangle(0, 0, memPageBMP.Width, memPageBMP.Height), PixelFormat.Format16bppRgb565);
                Bitmap clonedPageBMP = new Bitmap(convertedPageBMP);
                convertedPageBMP.Dispose();
                Bitmap sectionBMP = clonedPageBMP.Clone(rectSection, PixelFormat.Format16bppRgb565);
                this._DataSectionBitmap = new Bitmap(sectionBMP);
                sectionBMP.Dispose();
                clonedPageBMP.Dispose();
                memPageBMP.Dispose();

                Graphics g = Graphics.FromImage(this._DataSectionBitmap);
                Font font = new Font(fontFamily, 18f, FontStyle.Regular, GraphicsUnit.Pixel);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Far;
                stringFormat.LineAlignment = StringAlignment.Far;

                // The organisation entries are laid out right to left. Each one is right-aligned
                // in a rectangle that ends where the previous one began, starting from the right
                // edge of PraxisDataSection.
                string[] orgLine = this.LineOrganisation();
                bool even = false;
                Rectangle rectText;
                rectText = this.PraxisDataSection;
                rectText.X += rectText.Width;
                foreach (string text in orgLine)
                {
                    if (text != null)
                    {
                        SizeF textSize = g.MeasureString(text, font);
                        // The toggle flips for null entries too, so parity follows the array
                        // index. Even indexes are the names, drawn in WhiteSmoke with 3 pixels of
                        // padding. Odd indexes are the empty separators, drawn in orange and
                        // widened by 12 pixels, which makes them act as gaps.
                        textSize.Width += even ? 12 : 3;
                        rectText.Width = (int)textSize.Width;
                        rectText.X -= (int)textSize.Width;
                        g.DrawString(text, font, even ? Brushes.Orange : Brushes.WhiteSmoke, rectText, stringFormat);
                    }

                    even = !even;
                }

                Font boldFont = new Font(fontFamily, 18f, FontStyle.Regular, GraphicsUnit.Pixel);
                Font regularFont = new Font(fontFamily, 18f, FontStyle.Regular, GraphicsUnit.Pixel);
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Far;
                // The patient entries run left to right from PatientDataSection. Index 0 is a
                // single-space spacer widened by 1 pixel. Index 1 is the value, widened by 20
                // pixels. Nulls are skipped but still flip the toggle.
                string[] patientLine = this.LinePatient();
                even = true;
                rectText = this.PatientDataSection;
                foreach (string text in patientLine)
                {
                    if (text != null)
                    {
                        SizeF textSize;
                        if (even)
                            textSize = g.MeasureString(text, boldFont);
                        else
                            textSize = g.MeasureString(text, regularFont);
                        textSize.Width += even ? 1 : 20;
                        rectText.Width = (int)textSize.Width;
                        g.DrawString(text, even ? boldFont : regularFont, even ? Brushes.Orange : Brushes.WhiteSmoke, rectText, stringFormat);
                        rectText.X += (int)textSize.Width;
                    }

                    even = !even;
                }

                g.Dispose();

                // Download the patient data screen
                _log.Debug("CreateAndDownloadPatientDataScreens(): Download headline screen with patient data.");
                _log.Debug("_Device.SetDisplayPage(" + _ScreenPatientDataHeadLine + rectSection.Location.ToString() + ", _DataSectionBitmap, -1, -1, -1, -1)");
                // The headline page goes to the device at the strip's own location rather than at
                // (0, 0).
                _Device.SetDisplayPage(_ScreenPatientDataHeadLine, rectSection.Location, this._DataSectionBitmap, -1, -1, -1, -1);

                // HostConnectionLost
                Point hostPoint = new Point(0, 0);

                sourceFile = CentralPluginDirectory + _ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenOffsetImageLost + ".xio";
                // Each connection-lost page comes from raw screen 5 with two centered texts. For
                // three of them, the machine name is formatted into one of the texts.
                Bitmap imageHostLostLockBmp = memPageBMP = CreateMemoryPage(5, "", StringResource.DisplayMemoryPage_201_center, String.Format(StringResource.DisplayMemoryPage_201_center2, System.Environment.MachineName), "", _ScreenImageHostLostLock);
                g = Graphics.FromImage(memPageBMP);
                // Copying the header strip onto the page keeps the practice and patient data
                // visible while a connection is lost. This needs _DataSectionBitmap to have been
                // built above.
                g.DrawImage(this._DataSectionBitmap, hostPoint);
                g.Dispose();
                _log.Debug("_Device.SetDisplayPage(" + _ScreenImageHostLostLock + hostPoint.ToString() + ", bmpImageHostLostLock, -1, -1, -1, -1)");
                _Device.SetDisplayPage(_ScreenImageHostLostLock, hostPoint, imageHostLostLockBmp, -1, -1, -1, -1);

                // The saved copy is what CreateAndDownloadEraseFoileErrorScreens and later starts
                // can find on disk under the page id.
                sourceFile = CentralPluginDirectory + _ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenImageHostLostLock + ".xio";
                SaveBitmap(memPageBMP, sourceFile);
                memPageBMP.Dispose();

                //LAN Connection lost
                Point ptLANPoint = new Point(0, 0);
                Bitmap imageLinkLostLockBMP;

                imageLinkLostLockBMP = memPageBMP = CreateMemoryPage(5, "", StringResource.DisplayMemoryPage_202_center, StringResource.DisplayMemoryPage_202_center2, "", _ScreenImageLinkLostLock);
                g = Graphics.FromImage(memPageBMP);
                g.DrawImage(this._DataSectionBitmap, hostPoint);
                g.Dispose();
                _log.Debug("_Device.SetDisplayPage(" + _ScreenImageLinkLostLock + hostPoint.ToString() + ", bmpImageLinkLostLock, -1, -1, -1, -1)");
                _Device.SetDisplayPage(_ScreenImageLinkLostLock, ptLANPoint, imageLinkLostLockBMP, -1, -1, -1, -1);

                sourceFile = CentralPluginDirectory + _ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenImageLinkLostLock + ".xio";
                SaveBitmap(memPageBMP, sourceFile);
                memPageBMP.Dispose();

                // Host lost
                imageLinkLostLockBMP = memPageBMP = CreateMemoryPage(5, "", StringResource.DisplayMemoryPage_203_center, String.Format(StringResource.DisplayMemoryPage_203_center2, System.Environment.MachineName), "", _ScreenImageHostLost);
                g = Graphics.FromImage(memPageBMP);
                g.DrawImage(this._DataSectionBitmap, hostPoint);
                g.Dispose();
                _log.Debug("_Device.SetDisplayPage(" + _ScreenImageHostLost + hostPoint.ToString() + ", bmpImageHostLost, -1, -1, -1, -1)");
                _Device.SetDisplayPage(_ScreenImageHostLost, hostPoint, imageLinkLostLockBMP, -1, -1, -1, -1);

                sourceFile = CentralPluginDirectory + _ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenImageHostLost + ".xio";
                SaveBitmap(memPageBMP, sourceFile);
                memPageBMP.Dispose();

                //LAN Connection LinkLost
                imageLinkLostLockBMP = memPageBMP = CreateMemoryPage(5, "", String.Format(StringResource.DisplayMemoryPage_204_center, System.Environment.MachineName), StringResource.DisplayMemoryPage_204_center2, "", _ScreenImageLinkLost);
                g = Graphics.FromImage(memPageBMP);
                g.DrawImage(this._DataSectionBitmap, hostPoint);
                g.Dispose();
                _log.Debug("_Device.SetDisplayPage(" + _ScreenImageLinkLost + hostPoint.ToString() + ", bmpImageLinkLost, -1, -1, -1, -1)");
                _Device.SetDisplayPage(_ScreenImageLinkLost, hostPoint, imageLinkLostLockBMP, -1, -1, -1, -1);

                sourceFile = CentralPluginDirectory + _ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenImageLinkLost + ".xio";
                SaveBitmap(memPageBMP, sourceFile);
                memPageBMP.Dispose();
            }
            catch (Exception ex)
            {
                // Only the message is logged. Pages that were downloaded before the failure stay
                // on the device.
                string sLogTextError = "CreateAndDownloadPatientDataScreens(): Exception: ";
                _log.Error(sLogTextError + ex.Message);
            }

        }

        /// <summary>
        /// Overwrites the four connection-lost page ids on the device with generic pages loaded
        /// from disk, so patient data no longer appears on them. Each bitmap comes with a location
        /// read from its matching .ori file. The host bitmap goes to both host page ids, and the
        /// LAN bitmap goes to both link page ids.
        /// </summary>
        private void CreateAndDownloadEraseFoileErrorScreens()
        {
            try
            {
                _log.Debug("CreateAndDownloadEraseFoileErrorScreens(): Creates the screens, that contain a replacement for the patient data screens in the scan workflow and downloads them to the scanner.");
                // HostConnectionLost
                string sourceFile = CentralPluginDirectory + this._ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenOffsetHostConnectionLost + ".xio";
                string sFilePointOffset = CentralPluginDirectory + this._ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenOffsetHostConnectionLost + ".ori";
                Bitmap bmpLostConnectionHost = BitmapFromFile(sourceFile);
                // The point read from the .ori file sets where the bitmap is placed on the device
                // page, because these bitmaps are not full-screen at (0, 0).
                Point ptLostConnectionHost = ReadPointFromFile(sFilePointOffset);

                _log.Debug("_Device.SetDisplayPage(" + _ScreenOffsetHostConnectionLost + ptLostConnectionHost.ToString() + ", bmpLostConnectionHost, -1, -1, -1, -1)");
                _Device.SetDisplayPage(_ScreenImageHostLostLock, ptLostConnectionHost, bmpLostConnectionHost, -1, -1, -1, -1);

                _log.Debug("_Device.SetDisplayPage(" + _ScreenImageHostLost + ptLostConnectionHost.ToString() + ", bmpLostConnectionHost, -1, -1, -1, -1)");
                _Device.SetDisplayPage(_ScreenImageHostLost, ptLostConnectionHost, bmpLostConnectionHost, -1, -1, -1, -1);
                bmpLostConnectionHost.Dispose();

                //LAN Connection lost
                string sFileLANPage = CentralPluginDirectory + this._ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenOffsetLANConnectionLost + ".xio";
                string sFilePointOffsetLAN = CentralPluginDirectory + this._ScreenDirectory + @"\DisplayMemoryPage_" + _ScreenOffsetLANConnectionLost + ".ori"; ;
                Bitmap bmpLostConnectionLAN = BitmapFromFile(sFileLANPage);
                Point ptLostConnectionLAN = ReadPointFromFile(sFilePointOffsetLAN);

                _log.Debug("_Device.SetDisplayPage(" + _ScreenOffsetLANConnectionLost + ptLostConnectionLAN.ToString() + ", bmpLostConnectionLAN, -1, -1, -1, -1)");
                _Device.SetDisplayPage(_ScreenImageLinkLostLock, ptLostConnectionLAN, bmpLostConnectionLAN, -1, -1, -1, -1);
                _Device.SetDisplayPage(_ScreenImageLinkLost,     ptLostConnectionLAN, bmpLostConnectionLAN, -1, -1, -1, -1);
                bmpLostConnectionLAN.Dispose();

            }
            catch (Exception ex)
            {
                string sLogTextError = "CreateAndDownloadEraseFoileErrorScreens():  Exception: ";
                _log.Error(sLogTextError + ex.Message);
            }
        }

        /// <summary>
        /// Shows the stored headline page, but only if CreateAndDownloadPatientDataScreens has got
        /// as far as building _DataSectionBitmap. Otherwise it logs an error and changes nothing.
        /// </summary>
        private void DisplayPatientData()
        {
            if (this._DataSectionBitmap != null)
            {
                _log.Debug("_Device.DisplayPage(" + _ScreenPatientDataHeadLine + " )");
                _Device.DisplayPage(_ScreenPatientDataHeadLine);
            }
            else
            {
                _log.Error("DisplayPatientData(): _DataSectionBitmap == NULL");
            }
        }

        /// <summary>
        /// Loads _RawScreen_&lt;sourcePage&gt;.xio, converts it to RGB565, and draws head,
        /// bodyOrange, bodyWhite and foot into the fixed sections. destPage is only used in log
        /// text here. It returns null if the format conversion fails, and rethrows any other
        /// exception after logging it.
        /// </summary>
        private Bitmap CreateMemoryPage(int sourcePage, string head, string bodyOrange, string bodyWhite, string foot, int destPage)
        {
            try
            {
                _log.Debug("CreateMemoryPage( " + sourcePage + "," + head + "," + bodyOrange + "," + bodyWhite + "," + foot + "," + destPage + " )");
                string filePage = CentralPluginDirectory + this._ScreenDirectory + @"\_RawScreen_" + sourcePage + ".xio";
                _log.Debug("rawPageFile = " + filePage);
                Bitmap memPageBMP = BitmapFromFile(filePage);
                Bitmap clonedPageBMP;
                try
                {
                    clonedPageBMP = new Bitmap(memPageBMP.Clone(new Rectangle(0, 0, memPageBMP.Width, memPageBMP.Height), PixelFormat.Format16bppRgb565)); //Bad Parameter on Win XP
                }
                catch (Exception e)
                {
                    _log.Error("Exception " + e.Message + " in Bitmap.Clone() with file " + filePage + ". Probably not BMP 565 - Format on Win XP or Win Vista.");
                    // Returning null here also sets _DotNetPluginReady. Callers that draw on or
                    // save the result then throw and land in their own catch blocks.
                    _DotNetPluginReady = true;
                    memPageBMP.Dispose();
                    return null;
                }
                memPageBMP.Dispose();

                Graphics g = Graphics.FromImage(clonedPageBMP);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                bool bReduce = false;
                Font fontHead;
                Size textSize;
                // The headline font starts at 26 pixels and shrinks by 1 while the text is wider
                // than HeadlineSection. It stops once the text fits or the size reaches 20. At that
                // floor the text is drawn even if it is still too wide.
                int fHead = 26;
                do
                {
                    fontHead = new Font(fontFamily, fHead, FontStyle.Regular, GraphicsUnit.Pixel);
                    textSize = g.MeasureString(head, fontHead).ToSize();
                    if (this.HeadlineSection.Size.Width < textSize.Width)
                    {
                        if (fHead > 20)
                        {
                            fHead--;
                            fontHead.Dispose();
                            bReduce = true;
                            _log.Warn("CreateMemoryPage: Reduced font size to " + fHead);
                        }
                        else
                            bReduce = false;
                    }
                    else
                        bReduce = false;
                } while (bReduce);
                g.DrawString(head, fontHead, Brushes.WhiteSmoke, this.HeadlineSection, stringFormat);

                Font fontBodyOrange = new Font(fontFamily, 24f, FontStyle.Regular, GraphicsUnit.Pixel);
                g.DrawString(bodyOrange, fontBodyOrange, Brushes.Orange, this.BodytextSection, stringFormat);
                Size orangSize = g.MeasureString(bodyOrange, fontBodyOrange).ToSize();
                int orangeSpace;
                // Estimates how many lines the wrapped orange text takes and starts the white text
                // below it. For example, a width of 900 in a 400-wide body gives 900 / 400 = 2,
                // plus 1 makes 3 lines. With a height of 30 that is 90 pixels, plus _FrameWidthY.
                // A zero-width orange text still reserves one line height.
                orangeSpace = orangSize.Width == 0 ? 0 : orangSize.Width / BodytextSection.Width;
                orangeSpace++;
                orangeSpace = orangeSpace * orangSize.Height + _FrameWidthY;
                // The white body keeps the body's X and width and loses the reserved height from
                // its top.
                Rectangle restBodySection = new Rectangle(BodytextSection.X, BodytextSection.Y + orangeSpace, BodytextSection.Width, (BodytextSection.Height - orangeSpace));
                Font fontBodyWhite = new Font(fontFamily, 22f, FontStyle.Regular, GraphicsUnit.Pixel);
                g.DrawString(bodyWhite, fontBodyWhite, Brushes.WhiteSmoke, restBodySection, stringFormat);

                Font fontFoot = new Font(fontFamily, 26f, FontStyle.Regular, GraphicsUnit.Pixel);
                g.DrawString(foot, fontFoot, Brushes.WhiteSmoke, this.FootlineSection, stringFormat);

                g.Dispose();
                fontHead.Dispose();
                fontBodyOrange.Dispose();
                fontBodyWhite.Dispose();
                fontFoot.Dispose();
                return clonedPageBMP;
            }
            catch (Exception ex)
            {
                _log.Error("Exception in CreateMemoryPage( " + sourcePage + "," + head + "," + bodyOrange + "," + bodyWhite + "," + foot + "," + destPage + " ) : " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds a page with CreateMemoryPage and saves it as
        /// DisplayMemoryPage_&lt;destPage&gt;.xio. Every exception is logged and turned into a null
        /// return, including the one raised when CreateMemoryPage returns null, so callers must
        /// handle null.
        /// </summary>
        private Bitmap SaveMemoryPage(int sourcePage, string head, string bodyOrange, string bodyWhite, string foot, int destPage)
        {
            try
            {
                Bitmap bitmap = this.CreateMemoryPage(sourcePage, head, bodyOrange, bodyWhite, foot, destPage);
                _log.Debug("SaveMemoryPage( " + sourcePage + "," + head + "," + bodyOrange + "," + bodyWhite + "," + foot + "," + destPage + " )");
                String destFile = CentralPluginDirectory + this._ScreenDirectory + @"\DisplayMemoryPage_" + destPage + ".xio";
                _log.Debug("SaveMemoryPage to file " + destFile);
                SaveBitmap(bitmap, destFile);
                return bitmap;
            }
            catch (Exception ex)
            {
                _log.Error("Exception in SaveMemoryPage( " + sourcePage + "," + head + "," + bodyOrange + "," + bodyWhite + "," + foot + "," + destPage + " ) : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds the network reset page from raw screen 3 with only a headline, then draws four
        /// fixed title:value rows onto it. sourcePage is only used in the error log. It returns
        /// false on any exception.
        /// </summary>
        private bool CreateIpResetPage(int sourcePage, string head, int destPage)
        {
            try
            {
                const string INFO_TAG = "CreateIpResetPage:";
                _log.Debug(INFO_TAG);

                // SaveMemoryPage saves the plain page first. The save below overwrites the same
                // file with the version that has the rows drawn on it.
                Bitmap bitmap = this.SaveMemoryPage(3, head, "", "", "", destPage);
                string[] strings = 
                {
                    "IP Scanner:192.168.15.245",
                    "IP Gateway:192.168.15.245",
                    "Subnet:255.255.255.0",
                    "Port:6668"
                };
                // contentCount equals the array length here because none of the entries are null,
                // which the row rectangles in DisplayInfoData require.
                this.DisplayInfoData(ref bitmap, 44, strings, strings.Length, false);

                String destFile = CentralPluginDirectory + this._ScreenDirectory + @"\DisplayMemoryPage_" + destPage + ".xio";
                _log.Debug("SaveMemoryPage to file " + destFile);
                SaveBitmap(bitmap, destFile);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Exception in CreateIpResetPage( " + sourcePage + ", " + destPage + " ) : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// When a scan template is set, overlays a full-width strip cut from _scannerScreenBody at
        /// the series section. It carries a right-aligned orange counter. With _scanCount 0 and
        /// _ScanTemplateSize 3, the counter reads "Serie: 1/3".
        /// </summary>
        private void DisplaySeriesNumber(int destPage)
        {
            if (this._ScanTemplateSize > 0)
            {
                Rectangle recSection = this.SeriesDataSection;
                recSection.X = 0;
                recSection.Width = this.DisplaySize.Width;
                Bitmap sectionBmp = this._scannerScreenBody.Clone(recSection, PixelFormat.Format16bppRgb565);
                Bitmap img = new Bitmap(sectionBmp);
                sectionBmp.Dispose();
                Graphics g = Graphics.FromImage(img);
                Font font = new Font(fontFamily, 20f, FontStyle.Regular, GraphicsUnit.Pixel);
                Rectangle destSection = new Rectangle(0, 0, this.SeriesDataSection.Width - 1, this.SeriesDataSection.Height - 1);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Far;
                // _scanCount is a static field shared by all controller instances. Adding 1 shows
                // it as a 1-based position.
                string text = "Serie: " + (CDentalScannerController._scanCount + 1) + "/" + this._ScanTemplateSize;
                g.DrawString(text, font, Brushes.Orange, destSection, stringFormat);
                g.Dispose();
                _log.Debug("DisplayOnScreen(" + recSection.Location + ", SeriesDataSectionBitmap)");
                this.DisplayOnScreen(recSection.Location, img);
                img.Dispose();
            }
        }

        /// <summary>
        /// In demo mode, overlays a full-width strip with the demo text in bold orange, 10 pixels
        /// in from the left edge.
        /// </summary>
        private void DisplayDemoMode(int destPage)
        {
            if (_persistence.DemoMode == true)
            {
                Rectangle recSection = this.DemoModeSection;
                recSection.X = 0;
                recSection.Width = this.DisplaySize.Width;
                Bitmap backgroundBmp = this._scannerScreenBody.Clone(recSection, PixelFormat.Format16bppRgb565);
                Bitmap img = new Bitmap(backgroundBmp);
                backgroundBmp.Dispose();
                Graphics g = Graphics.FromImage(img);
                Font fontBold = new Font(fontFamily, 18f, FontStyle.Bold, GraphicsUnit.Pixel);
                Font fontRegular = new Font(fontFamily, 18f, FontStyle.Regular, GraphicsUnit.Pixel);

                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                string text;
                Rectangle destSection;

                text = StringResource.SCANNER_DEMO_MODE;
                destSection = new Rectangle(0, 0, DemoModeSection.Width - 1, DemoModeSection.Height - 1);
                destSection.X += 10;
                g.DrawString(text, fontBold, Brushes.Orange, destSection, stringFormat);
                g.Dispose();

                // The background is cut at the section's Y in _scannerScreenBody, but the device
                // location is moved down by _HeadHeight. The two use coordinates that differ by
                // the head height.
                recSection.Y += this._HeadHeight;
                _log.Debug("_Device.DisplayOnScreen( " + recSection.Location + ", DemoModeSectionBitmap, -1, -1, -1, -1 )");
                _Device.DisplayOnScreen(recSection.Location, img, -1, -1, -1, -1);
                img.Dispose();
            }
        }

        /// <summary>
        /// Draws a progress bar over a strip cut from backGround and stores it on the device as
        /// page fileNo without showing it. DisplayScrollbarWithCountDown later shows that page by
        /// id. Exceptions are only logged.
        /// </summary>
        private void StoreScrollbarWithCountDown(int part, int fileNo, Bitmap backGround)
        {
            try
            {
                _log.Debug("StoreScrollbarWithCountDown(" + part + ", " + fileNo + ", Bitmap backGround)");
                Rectangle recSection = this.ScrollbarSection;
                recSection.X = 0;
                recSection.Width = this.DisplaySize.Width;
                Bitmap backgroundBmp = backGround.Clone(recSection, PixelFormat.Format16bppRgb565);
                Bitmap img = new Bitmap(backgroundBmp);
                backgroundBmp.Dispose();
                Graphics g = Graphics.FromImage(img);

                // part runs from 0, an empty bar, to 24, a full bar. For example, part 6 gives
                // 0.25, so the orange fill is a quarter of ScrollbarSection.Width.
                double relation = 1.0 * part / 24; // 1.0 means all scans were delivered to client. There are 24 parts in the scrollbar.

                // The border is 1 pixel smaller than the section in each direction, so its right
                // and bottom edges fall inside the bitmap. It is drawn after the fill so the
                // outline stays on top.
                Rectangle recSectionBorder = new Rectangle(this.ScrollbarSection.X, 0, this.ScrollbarSection.Width - 1, this.ScrollbarSection.Height - 1);
                Rectangle recOrange = new Rectangle(this.ScrollbarSection.X, 0, (int)(relation * this.ScrollbarSection.Width), this.ScrollbarSection.Height);
                g.FillRectangle(Brushes.Orange, recOrange);
                g.DrawRectangle(Pens.Gray, recSectionBorder);
                g.Dispose();

                recSection.Y += this._HeadHeight;
                _log.Debug("_Device.SetDisplayPage(" + fileNo + recSection.Location + " ScrollbarSectionBitmap, -1, -1, -1, -1);");
                _Device.SetDisplayPage(fileNo, recSection.Location, img, -1, -1, -1, -1);
                img.Dispose();
            }
            catch (Exception eEx)
            {
                _log.Error(eEx.Message);
            }
        }

        /// <summary>
        /// Shows a page that StoreScrollbarWithCountDown stored earlier. Nothing here checks that
        /// the page was stored.
        /// </summary>
        private void DisplayScrollbarWithCountDown(int page)
        {
            _log.Debug("_Device.DisplayPage(" + page + ")");
            _Device.DisplayPage(page);
        }

        /// <summary>
        /// Writes enabled info lines as "LABEL:value" into fixed slots of _InfoScreenData (0 to 4
        /// and 6), so DisplayInfoData can split them at the colon. It returns how many settings are
        /// enabled, which is the contentCount DisplayInfoData expects.
        /// </summary>
        public int FillInfoScreen()
        {
            int contentLineCount = 0;

            if (_persistence.InfoOrganisationPractice == true)
            {
                // _Patient slots as used here: 0 and 1 make up the name, 2 the birthday, 3 the ID,
                // 4 the doc, and 5 the practice.
                this._InfoScreenData[0] = StringResource.PRACTICE + ":" + this._Patient[5];
                contentLineCount++;
            }

            if (_persistence.InfoPatientName == true)
            {
                this._InfoScreenData[1] = StringResource.NAME + ":" + this._Patient[0] + " " + this._Patient[1];
                contentLineCount++;
            }

            if (_persistence.InfoPatientDateOfBirth == true)
            {
                this._InfoScreenData[2] = StringResource.BIRTHDAY + ":" + this._Patient[2];
                contentLineCount++;
            }

            if (_persistence.InfoPatientID == true)
            {
                this._InfoScreenData[3] = StringResource.ID + ":" + this._Patient[3];
                contentLineCount++;
            }

            if (_persistence.InfoOrganisationDoc == true)
            {
                this._InfoScreenData[4] = StringResource.DOC + ":" + this._Patient[4];
                contentLineCount++;
            }

            if (_persistence.InfoOrganisationPC == true)
            {
                this._InfoScreenData[6] = StringResource.PC + ":" + SystemInformation.ComputerName;
                contentLineCount++;
            }
            return contentLineCount;
        }

        /// <summary>
        /// Fills the 6-entry array from the end downwards in value and empty-separator pairs:
        /// practice at 4 and 5, doc at 2 and 3, PC at 0 and 1. When a setting is off, the later
        /// pairs move up to fill its slots and the leading slots stay null. Because the header is
        /// drawn right to left, index 0 ends up rightmost.
        /// </summary>
        public string[] LineOrganisation()
        {
            string[] sHline = new string[6];
            int pos = 5; // We begin with the last entry and count down

            if (this._persistence.HeadOrgPractice == true)
            {
                sHline[pos--] = "";
                sHline[pos--] = this._Patient[5];
            }
            if (this._persistence.HeadOrgDoc == true)
            {
                sHline[pos--] = "";
                sHline[pos--] = this._Patient[4];
            }
            if (this._persistence.HeadOrgPC == true)
            {
                sHline[pos--] = "";
                // pos is already 0 after the previous decrement, so this entry is written without
                // decrementing again and stays inside the array.
                sHline[pos] = SystemInformation.ComputerName;
            }

            return sHline;
        }

        /// <summary>
        /// Only indexes 0 and 1 are ever set: a single-space spacer, then one value. The name takes
        /// priority, then the ID, and otherwise _Patient[2] is used. Indexes 2 and 3 stay null and
        /// are skipped when drawn.
        /// </summary>
        public string[] LinePatient()
        {
            string[] sHline = new string[4];
            int pos = 0;

            if (this._persistence.HeadPatient == true)
            {
                sHline[pos++] = " ";
                sHline[pos++] = this._Patient[0] + " " + this._Patient[1];
            }
            else
            {
                if (this._persistence.HeadID == true)
                {
                    sHline[pos++] = " ";
                    sHline[pos] = this._Patient[3];
                }
                else
                {
                    sHline[pos++] = " ";
                    sHline[pos] = this._Patient[2];
                }
            }
            return sHline;
        }
    }
}
