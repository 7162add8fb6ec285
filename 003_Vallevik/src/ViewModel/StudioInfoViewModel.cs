/*
 * Holds the studio summary for a studio info view and opens its sample or environment photos in
 * the shared image preview. Each command passes the clicked photo and the full matching photo list
 * from StudioSimpleInfo to the OtherImgPreview view model, then sends the "openOtherImgPreview"
 * message so a listening view can show it. StudioSimpleInfo must be set before either command
 * runs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Windows.Input;
using Vallevik.Model;

namespace Vallevik.ViewModel
{
    public class StudioInfoViewModel : BaseViewModel
    {
        private StudioSimpleInfo studioSimpleInfo;

        public StudioSimpleInfo StudioSimpleInfo
        {
            get { return studioSimpleInfo; }
            set
            {
                studioSimpleInfo = value;
                RaisePropertyChanged("StudioSimpleInfo");
            }
        }
        public ICommand OpenSimplePhotoCommand { get; set; }
        public ICommand OpenEvPhotoCommand { get; set; }

        public StudioInfoViewModel()
        {
            OpenSimplePhotoCommand = new RelayCommand<Vallevik.Model.PhotoDto>(OpenSimplePhoto);
            OpenEvPhotoCommand = new RelayCommand<Vallevik.Model.PhotoDto>(OpenEvPhoto);
        }

        /// <summary>
        /// 加载工作室简要样片
        /// </summary>
        /// <param name="photo"></param>
        private void OpenSimplePhoto(Vallevik.Model.PhotoDto photo)
        {
            IList<Vallevik.Model.PhotoDto> list = studioSimpleInfo.DemoPhotos;
            // The list is handed over before the message is sent, so a view reacting to the
            // message finds the new photos already in place.
            GlobalContext.Current.VM.OtherImgPreview.SetFileList(photo, list);
            Messenger.Default.Send<object>(null, "openOtherImgPreview");
        }
        /// <summary>
        /// 加载工作室环境照片
        /// </summary>
        /// <param name="photo"></param>
        private void OpenEvPhoto(Vallevik.Model.PhotoDto photo)
        {
            IList<Vallevik.Model.PhotoDto> list = studioSimpleInfo.EnvironmentPhotos;
            GlobalContext.Current.VM.OtherImgPreview.SetFileList(photo, list);
            Messenger.Default.Send<object>(null, "openOtherImgPreview");
        }


        public ICommand TestCommand { get; set; }

    }
}
