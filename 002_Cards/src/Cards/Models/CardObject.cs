/*
 * Stores each card in its own folder under app data, holding the JSON data file, the photo and a
 * thumbnail. GetSaveFolder is where folders get created and a draft gets its Id, and every write
 * goes through it. After Delete the card stops reading and writing. After ProtectFromOverwriting,
 * the next Save or OpenNewPhoto first turns the card into a new draft in a fresh folder and leaves
 * the locked folder untouched. ImageRect, set by OpenNewPhoto, crops both the thumbnail and the
 * images for sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Cards.Common.Helpers;
using Cards.Common.Models;
using Cards.Helpers;
using System.Net;

namespace Cards.Models
{
    public class CardObject : Cards.Common.Models.CardObject
    {
        /// <summary>
        /// Set by Delete. From then on GetPath, GetSaveFolder, Save, OpenNewPhoto and OpenPhoto
        /// return null or do nothing, so a deleted card cannot recreate its folder.
        /// </summary>
        bool _isDeleted = false;
        bool _isLocked = false;

        public CardObject()
        {
            MessageFontFamily = "Segoe Print";
        }

        public override string GetPath(string fileName = "")
        {
            if (_isDeleted)
                return null;

            return "file://" + Path.Combine(Paths.AppData, ParentFolderName, Id, fileName);
        }

        /// <summary>
        /// Creates the parent and card folders as needed. A draft without an Id gets DraftName, a
        /// dash and the current tick count, which is the form IsDraft and GetIds expect. The first
        /// call on a new draft therefore fixes its folder for all later calls.
        /// </summary>
        public string GetSaveFolder()
        {
            if (_isDeleted)
                return null;

            // Save folder
            string path = Path.Combine(Paths.AppData, ParentFolderName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Id
            if (string.IsNullOrEmpty(Id) && State == StateEnum.Draft)
                Id = DraftName + "-" + DateTime.Now.Ticks.ToString();
            else if (string.IsNullOrEmpty(Id))
                throw new Exception("Unknown Id");

            path = Path.Combine(path, Id);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Unlocking comes first, so a protected card is written as a new draft rather than over
        /// the locked folder. The thumbnail is rebuilt after the JSON is written.
        /// </summary>
        public async override Task Save(bool isSendMessage = true)
        {
            if (_isDeleted)
                return;

            if (_isLocked)
                UnLock();

            string folder = GetSaveFolder();
            string file = Path.Combine(folder, DataName);
            var json = await JsonConvert.SerializeObjectAsync(this);
            File.WriteAllText(file, json);

            await UpdateThumb(new Size(240, 240));

            if (isSendMessage)
                Cards.Common.Notifications.CardObjectChanged.OnNext(this);
        }

        public async override Task Delete(bool isSendMessage = true)
        {
            // A card that was never saved has no Id and no folder to remove.
            var path = string.IsNullOrEmpty(Id) ? null : Path.Combine(Paths.AppData, ParentFolderName, Id);
            await Task.Run(() => 
            {
                if (path != null && Directory.Exists(path))
                    Directory.Delete(path, true);
            });
            _isDeleted = true;

            if (isSendMessage)
                Cards.Common.Notifications.CardObjectDeleted.OnNext(this);
        }

        public override void ProtectFromOverwriting()
        {
            _isLocked = true;
        }

        /// <summary>
        /// The old folder must be read before Id is cleared, because GetSaveFolder derives the
        /// folder from Id. Only the photo is copied; the caller's Save writes the new data file and
        /// thumbnail. A missing photo raises FileNotFoundException, an IOException, so it is
        /// ignored.
        /// </summary>
        private void UnLock()
        {
            var oldFolder = GetSaveFolder();

            Id = null;
            State = StateEnum.Draft;
            JobId = null;
            CreateDate = DateTime.Now;
            SentDate = null;

            var newFolder = GetSaveFolder();
            try
            {
                File.Copy(Path.Combine(oldFolder, PhotoName), Path.Combine(newFolder, PhotoName));
            }
            catch (IOException) // Use wasn't open a photo yet
            { }   

            _isLocked = false;
        }

        public async Task<BitmapSource> OpenNewPhoto(BitmapSource img)
        {
            if (_isDeleted)
                return null;

            if (_isLocked)
                UnLock();

            string folder = GetSaveFolder();
            img.Save(Path.Combine(folder, PhotoName));

            var settings =  ServiceProvider.Current.GetService<ISettings>();
            var imageSize = new Size(settings.CardWidthInCentimeters, settings.CardHeightInCentimeters);
            var bitmapSize = new Size(img.PixelWidth, img.PixelHeight);
            var resizeX = bitmapSize.Width / imageSize.Width;
            var resizeY = bitmapSize.Height / imageSize.Height;
            // Taking the smaller scale keeps the crop inside the image. Example: a 4000x3000 pixel
            // image on a 14.5x15 cm card gives resizeX about 275.9 and resizeY 200, so resize is
            // 200. The crop is 2900x3000 with X = (4000-2900)/2 = 550 and Y = 0.
            var resize = Math.Min(resizeX, resizeY);
            
            this.ImageRect = new Common.Models.Rect()
            {
                Width = (uint)(resize * imageSize.Width),
                Height = (uint)(resize * imageSize.Height),
                X = ((uint)img.PixelWidth - (uint)(resize * imageSize.Width)) / 2,
                Y = ((uint)img.PixelHeight - (uint)(resize * imageSize.Height)) / 2
            };

            await Save();

            return img;
        }

        public async Task<BitmapSource> OpenNewPhoto(string file)
        {
            var img = BitmapHelper.Load(file);
            return await OpenNewPhoto(img);
        }

        /// <summary>
        /// Returns null when the card is deleted, when no photo can be found or fetched, or when
        /// the file cannot be decoded. Reading the folder through GetSaveFolder gives a new draft
        /// its Id.
        /// </summary>
        public async override Task<object> OpenPhoto()
        {
            if (_isDeleted)
                return null;

            // Open
            string folder = GetSaveFolder();
            string photoPath = Path.Combine(folder, PhotoName);

            // The download is tried only for a non-draft card with a JobId. A failed user lookup
            // or an order with no matching Id leaves the file missing, and the method returns
            // null.
            if (!File.Exists(photoPath) && State != StateEnum.Draft && !string.IsNullOrEmpty(JobId))
            {
                var user = await ServiceProvider.Current.GetService<IAccount>().GetUserInfo();
                if (user.Status == KnownStatus.ok)
                {
                    var order = user.Orders.FirstOrDefault(x => x.Id.ToString() == JobId);
                    if (order != null)
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            await webClient.DownloadFileTaskAsync(new Uri(user.RootUrl + order.ImageUrl), photoPath);
                        }
                    }
                }
            }

            if (File.Exists(photoPath))
            {
                try
                {
                    return BitmapHelper.Load(photoPath);
                }
                catch(NotSupportedException) // Wrong file type??? Let's remove it
                {
                    // Removing the undecodable file lets a later call try the download again; a
                    // failed delete is ignored.
                    try
                    {
                        File.Delete(photoPath);
                    }
                    catch { }
                }
            }

            return null;
        }

        public async override Task<object> PhotoPicker()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Images|*.jpg;*.jpeg;*.png";
            if (dialog.ShowDialog(Application.Current.MainWindow) == true)
                return await OpenNewPhoto(dialog.FileName);

            return null;
        }

        public async override Task DownloadThumb(Uri uri)
        {
            using (WebClient client = new WebClient())
            {
                var folder = GetSaveFolder();
                await client.DownloadFileTaskAsync(uri, Path.Combine(folder, ThumbName));
            }
        }

        /// <summary>
        /// The photo must be a BitmapSource. Two worker tasks crop it by ImageRect: one scales it
        /// to the card size at TargetDpi for printing, the other to 200x200. Both come back Base64
        /// encoded as (print image, thumbnail).
        /// </summary>
        public async override Task<Tuple<string, string>> GetImagesForSending(object photo)
        {
            var settings = ServiceProvider.Current.GetService<ISettings>();
            var bitmap = (BitmapSource)photo;
            var rect = ImageRect.ToInt32Rect();

            var tasks = new List<Task<string>>();
            tasks.Add(Task.Run<string>(() =>
            {
                var imageSize = new Size(settings.CardWidthInCentimeters.ConvertToPixels(settings.TargetDpi), settings.CardHeightInCentimeters.ConvertToPixels(settings.TargetDpi));
                var buf = bitmap.Transform(rect, imageSize).GetBytes();
                return Convert.ToBase64String(buf);
            }));

            tasks.Add(Task.Run<string>(() =>
            {
                var thumbSize = new Size(200, 200);
                var buf = bitmap.Transform(rect, thumbSize).GetBytes();
                return Convert.ToBase64String(buf);
            }));

            // WhenAll rethrows a failure from either task, so the Result reads run only when both
            // succeeded.
            await Task.WhenAll(tasks);

            return Tuple.Create(tasks[0].Result, tasks[1].Result);
        }

        private async Task UpdateThumb(Size targetSize)
        {
            await Task.Run(() =>
            {
                string folder = GetSaveFolder();
                string photoPath = Path.Combine(folder, PhotoName);
                if (File.Exists(photoPath))
                {
                    var img = BitmapHelper.Load(photoPath);
                    img.Save(Path.Combine(folder, ThumbName), ImageRect.ToInt32Rect(), targetSize);
                }
            });
        }

        /// <summary>
        /// A card with an Id is judged by the draft prefix alone, so a non-prefixed Id counts as
        /// not a draft whatever State says.
        /// </summary>
        public override bool IsDraft()
        {
            // A fresh card has no Id before its first save; GetSaveFolder makes it a draft then.
            return string.IsNullOrEmpty(Id) ? State == StateEnum.Draft : Id.StartsWith(DraftName + "-");
        }
    }
}
