/*
 * View model for a photo viewer that steps through a list of PhotoDto. SetFileList fills the list
 * and picks the start photo; Next and Previous move by one within the bounds. Each actual change
 * of CurrentPhoto sends "initOtherTransform" and "refreshOtherPreview", and closing sends
 * "closeOtherPreview".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Vallevik.Model;

namespace Vallevik.ViewModel
{
    /// <summary>
    /// OtherImgPreviewWindow: a studio's sample or environment photos, one at a time.
    /// </summary>
    public class OtherImgPreviewViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for CurrentPhoto.
        /// </summary>
        private PhotoDto currentPhoto;

        public OtherImgPreviewViewModel()
        {
            PhotoList = new ObservableCollection<PhotoDto>();
            NextCommand = new RelayCommand(() => Move(1));
            PreviousCommand = new RelayCommand(() => Move(-1));
            // The window closes itself on this message; the view model holds no reference to it.
            CloseCommand = new RelayCommand(() => Messenger.Default.Send<object>(null, "closeOtherPreview"));
        }

        public ObservableCollection<PhotoDto> PhotoList { get; }

        public ICommand NextCommand { get; set; }

        public ICommand PreviousCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Changing it puts the new photo in the window, unzoomed.
        /// </summary>
        public PhotoDto CurrentPhoto
        {
            get { return currentPhoto; }
            set
            {
                // Set returns false when the same photo is assigned again; no messages go out
                // then.
                if (!Set(ref currentPhoto, value))
                {
                    return;
                }
                // The transform reset is sent before the refresh, so the new photo appears
                // unzoomed.
                Messenger.Default.Send<object>(null, "initOtherTransform");
                Messenger.Default.Send<object>(null, "refreshOtherPreview");
            }
        }

        public void SetFileList(PhotoDto current, IList<PhotoDto> list)
        {
            // The list keeps its instance, so bindings stay attached; only its contents are
            // replaced.
            PhotoList.Clear();
            foreach (var photo in list)
            {
                PhotoList.Add(photo);
            }
            // Assigned after the list is filled, so Move can find it. If it is the photo already
            // shown, the window gets no refresh.
            CurrentPhoto = current;
        }

        private void Move(int step)
        {
            // With four photos and the current one at index 3, Next gives 4, which is out of
            // range, so nothing changes. If CurrentPhoto is not in the list, IndexOf gives -1, so
            // Next lands on index 0.
            int index = PhotoList.IndexOf(CurrentPhoto) + step;
            if (index >= 0 && index < PhotoList.Count)
            {
                CurrentPhoto = PhotoList[index];
            }
        }
    }
}
