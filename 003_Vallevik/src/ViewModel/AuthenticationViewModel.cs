/*
 * Backs a form where a customer submits or views certification details. Load fetches the customer
 * record on a background task, from PhotoGrapherService when the user type is 影楼 and from
 * PhotoStudioService otherwise. It then shows a rejection reason, switches to view-only mode, or
 * copies the record into bindable properties and loads the region lists. Three photo slots (logo,
 * ID card A, ID card B) are uploaded through storage tasks. The integer tag 1, 2 or 3 carried by
 * each task routes progress and completion events back to that slot's properties. Post checks the
 * fields, asks for an SMS code or a confirmation, and sends an UpdateUserInfo on a background
 * task.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using Vallevik.Model;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using static Vallevik.Model.Enums;
using Vallevik.Helper;
using System.IO;
using Vallevik.Services;
using System.Windows.Controls;
using Vallevik.Storage;
using Vallevik.CalbeFen;
using Vallevik.View;
using Vallevik.Model.Api_Entites;
using System.Windows;
using System.Threading.Tasks;

namespace Vallevik.ViewModel
{
    public class AuthenticationViewModel : BaseViewModel
    {
        #region 构造
        /// <summary>
        /// The three PhotoDto slots and both lists are created once and never replaced. Load and
        /// the upload callbacks change them in place, so bindings to these objects stay attached.
        /// Each upload command passes its slot together with tag 1 (logo), 2 (ID card A) or 3 (ID
        /// card B).
        /// </summary>
        public AuthenticationViewModel()
        {
            Logo = new PhotoDto();
            IdCardAPhotoInfo = new PhotoDto();
            IdCardBPhotoInfo = new PhotoDto();
            ProvinceList = new ObservableCollection<Province>();
            CityList = new ObservableCollection<City>();

            UploadLogoCommand = new RelayCommand(() => UploadPhoto(Logo,1));
            UploadIdCardAPhotoCommand = new RelayCommand(() => UploadPhoto(IdCardAPhotoInfo, 2));
            UploadIdCardBPhotoCommand = new RelayCommand(() => UploadPhoto(IdCardBPhotoInfo, 3));
            PostCommand = new RelayCommand(Post);
        }
        #endregion

        #region 浏览认证资料单选选项
        /// <summary>
        /// 浏览或认证单选选项
        /// 1.浏览
        /// </summary>
        public static int ViewType { get; set; }
        #endregion

        #region 开始加载
        /// <summary>
        /// Runs when LoadCommand fires. The fail reason, busy flag and view-only flag are reset
        /// before the background work so that a repeated load does not show stale state. Scalar
        /// setters inside the task raise PropertyChanged off the UI thread. Message boxes and
        /// collection edits go through the Dispatcher instead.
        /// </summary>
        protected override void Load()
        {
            base.Load();
            CertificateFailReason = null;
            IsExecuting = true;
            ViewAuthenticationOk = false;
            Task.Factory.StartNew(() =>
            {
                ApiResponse<CustomerInfo> customerInfoResponse = null;
                // The user type picks which service supplies the customer record. Post uses the
                // same split when it sends the update.
                if (GlobalContext.Current.Customer.UserType == Vallevik.Model.Enums.UserType.影楼)
                {
                    customerInfoResponse = PhotoGrapherService.GetPhotoGrapherInfo(GlobalContext.Current.BasicParam);
                }
                else
                {
                    customerInfoResponse = PhotoStudioService.GetPhotoStudioInfo(GlobalContext.Current.BasicParam);
                }
                // On failure the error is shown, the form is freed and the fields are left as they
                // were.
                if (!customerInfoResponse.Success)
                {
                    IsExecuting = false;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        TJMessageBox.Show(AuthenticationWindow.Current, "提示", customerInfoResponse.Error.Message)));
                    return;
                }
                // The record is cached in GlobalContext because loadCities and Post read it from
                // there, not from this view model.
                GlobalContext.Current.CustomerInfo = customerInfoResponse.Result;
                IsExecuting = false;
                CustomerInfo info = GlobalContext.Current.CustomerInfo;
                // For a rejected record the reason text is a fixed prefix, then
                // auditResponse.Result, then "。 ". A null Result concatenates as an empty string.
                // This path still continues on to fill the form so the customer can correct and
                // resubmit.
                if (info.CertifiedStauts == CertifiedStauts.审核不通过)
                {
                    string tmpFailReason = "您的信息审核未通过，原因是：";

                    //获取认证失败原因
                    StringApiResponse auditResponse = SystemConfigService.GetUnAuditInfo(GlobalContext.Current.BasicParam);
                    tmpFailReason += auditResponse.Result;
                    tmpFailReason += "。 ";
                    CertificateFailReason = tmpFailReason;
                }
                else if (info.CertifiedStauts == CertifiedStauts.已认证 && ViewType == 1)
                {
                    ViewAuthenticationOk = true;
                    return;
                }
                // loadCities starts its own task and is not awaited. The province list can
                // therefore arrive before or after the fields below are filled.
                loadCities();

                if (info != null)
                {
                    // The service's AlipayId value is shown as AlipayAccount, and Post sends it
                    // back as alipayId.
                    Name = info.Name;
                    Address = info.Address;
                    LegalPersonName = info.LegalPersonName;
                    LegalPersonPhoneNumber = info.LegalPersonPhoneNumber;
                    WorkQQ = info.WorkQQ;
                    WorkPhoneNumber = info.WorkPhoneNumber;
                    AlipayAccount = info.AlipayId;
                    AlipayName = info.AlipayName;


                    // Slots are updated in place rather than replaced. An ID card side that
                    // already has a photo hides its upload button. The logo has no such button
                    // flag.
                    if (info.PhotoInfo != null)
                    {
                        Logo.Id = info.PhotoInfo.Id;
                        Logo.ThumbnailUrl = info.PhotoInfo.ThumbnailUrl;
                    }
                    if (info.IdCardAPhotoInfo != null)
                    {
                        IdCardAPhotoInfo.Id = info.IdCardAPhotoInfo.Id;
                        BtnIdCardAVisibility = false;
                        IdCardAPhotoInfo.ThumbnailUrl = info.IdCardAPhotoInfo.ThumbnailUrl;
                    }
                    if (info.IdCardBPhotoInfo != null)
                    {
                        IdCardBPhotoInfo.Id = info.IdCardBPhotoInfo.Id;
                        BtnIdCardBVisibility = false;
                        IdCardBPhotoInfo.ThumbnailUrl = info.IdCardBPhotoInfo.ThumbnailUrl;
                    }
                }
                else
                {
                    Logo.Id = 0;
                    Logo.ThumbnailUrl = null;
                    IdCardAPhotoInfo.Id = 0;
                    IdCardAPhotoInfo.ThumbnailUrl = null;
                    IdCardBPhotoInfo.Id = 0;
                    IdCardBPhotoInfo.ThumbnailUrl = null;
                }
            });
        }

        /// <summary>
        /// 加载地区
        /// </summary>
        private void loadCities()
        {
            // The province fetch runs on a worker thread. The list is rebuilt on the UI thread
            // because ObservableCollection changes raise events to bound controls. On a failed
            // response both lists are left unchanged and no message is shown.
            Task.Factory.StartNew(() =>
            {
                var provinceResponse = SystemConfigService.GetAllProvince(GlobalContext.Current.BasicParam);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (provinceResponse.Success)
                    {
                        ProvinceList.Clear();
                        foreach (var item in provinceResponse.Result)
                        {
                            ProvinceList.Add(item);
                        }
                        if (GlobalContext.Current.CustomerInfo != null)
                        {
                            SelectedProvince = ProvinceList.FirstOrDefault(p => p.Id == GlobalContext.Current.CustomerInfo.Province);
                            SelectedCity = CityList.FirstOrDefault(x => x.Id == GlobalContext.Current.CustomerInfo.City);
                        }
                        else
                        {
                            SelectedProvince = ProvinceList[0];
                        }
                    }
                }));

            });
        }
        #endregion
        #region 属性
        public ICommand UploadLogoCommand { get; set; }
        public ICommand UploadIdCardAPhotoCommand { get; set; }
        public ICommand UploadIdCardBPhotoCommand { get; set; }
        public ICommand PostCommand { get; set; }

        public PhotoDto Logo { get; set; }
        public PhotoDto IdCardAPhotoInfo { get; set; }
        public PhotoDto IdCardBPhotoInfo { get; set; }

        private bool isExecuting;
        /// <summary>
        /// True while Load fetches the customer record and while Post sends the update.
        /// </summary>
        public bool IsExecuting
        {
            get { return isExecuting; }
            set
            {
                isExecuting = value;
                RaisePropertyChanged("IsExecuting");
            }
        }

        /// <summary>
        /// One task is kept per slot so that a new upload in that slot can stop the task it
        /// replaces.
        /// </summary>
        private IStorageTask logoUploader;
        private IStorageTask idCardAUploader;
        private IStorageTask idCardBUploader;

        private string logoUploadProcess;
        /// <summary>
        /// Progress text such as "38%", set by Task_OnProcessChanged. It is emptied when an upload
        /// starts and when it completes.
        /// </summary>
        public string LogoUploadProcess
        {
            get { return logoUploadProcess; }
            set
            {
                logoUploadProcess = value;
                RaisePropertyChanged("LogoUploadProcess");
            }
        }

        private bool logoUploading;
        /// <summary>
        /// While true, UploadPhoto ignores further logo clicks, so no second file dialog opens for
        /// the same slot.
        /// </summary>
        public bool LogoUploading
        {
            get { return logoUploading; }
            set
            {
                logoUploading = value;
                RaisePropertyChanged("LogoUploading");
            }
        }

        public ObservableCollection<Vallevik.Model.Province> ProvinceList { get; set; }
        public ObservableCollection<Vallevik.Model.City> CityList { get; set; }

        private Vallevik.Model.Province selectedProvince;
        /// <summary>
        /// Setting a province always clears CityList first. A null province, or one with null or
        /// empty Cities, leaves the city null. Otherwise every city is copied in and the first one
        /// is selected. Example: a province with cities [A, B] gives CityList [A, B] and
        /// SelectedCity A.
        /// </summary>
        public Vallevik.Model.Province SelectedProvince
        {
            get { return selectedProvince; }
            set
            {
                selectedProvince = value;
                RaisePropertyChanged("SelectedProvince");
                CityList.Clear();
                if (value == null || value.Cities == null || value.Cities.Count == 0)
                {
                    SelectedCity = null;
                    return;
                }
                foreach (var item in value.Cities)
                {
                    CityList.Add(item);
                }
                SelectedCity = CityList[0];
            }
        }

        private Vallevik.Model.City selectedCity;
        public Vallevik.Model.City SelectedCity
        {
            get { return selectedCity; }
            set
            {
                selectedCity = value;
                RaisePropertyChanged("SelectedCity");
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                RaisePropertyChanged("Address");
            }
        }

        private string legalPersonName;
        public string LegalPersonName
        {
            get { return legalPersonName; }
            set
            {
                legalPersonName = value;
                RaisePropertyChanged("LegalPersonName");
            }
        }

        private string legalPersonPhoneNumber;
        public string LegalPersonPhoneNumber
        {
            get { return legalPersonPhoneNumber; }
            set
            {
                legalPersonPhoneNumber = value;
                RaisePropertyChanged("LegalPersonPhoneNumber");
            }
        }
        private string workQQ;
        public string WorkQQ
        {
            get { return workQQ; }
            set
            {
                workQQ = value;
                RaisePropertyChanged("WorkQQ");
            }
        }

        private string workPhoneNumber;
        public string WorkPhoneNumber
        {
            get { return workPhoneNumber; }
            set
            {
                workPhoneNumber = value;
                RaisePropertyChanged("WorkPhoneNumber");
            }
        }


        private bool idCardAUploading;
        public bool IdCardAUploading
        {
            get { return idCardAUploading; }
            set
            {
                idCardAUploading = value;
                RaisePropertyChanged("IdCardAUploading");
            }
        }

        private string idCardAUploadProcess;
        public string IdCardAUploadProcess
        {
            get { return idCardAUploadProcess; }
            set
            {
                idCardAUploadProcess = value;
                RaisePropertyChanged("IdCardAUploadProcess");
            }
        }


        private bool idCardBUploading;
        public bool IdCardBUploading
        {
            get { return idCardBUploading; }
            set
            {
                idCardBUploading = value;
                RaisePropertyChanged("IdCardBUploading");
            }
        }

        private string idCardBUploadProcess;
        public string IdCardBUploadProcess
        {
            get { return idCardBUploadProcess; }
            set
            {
                idCardBUploadProcess = value;
                RaisePropertyChanged("IdCardBUploadProcess");
            }
        }

        /// <summary>
        /// Starts true. It is hidden when the slot already holds a photo or an upload starts, and
        /// shown again after a failed upload.
        /// </summary>
        private bool btnIdCardAVisibility = true;
        public bool BtnIdCardAVisibility
        {
            get { return btnIdCardAVisibility; }
            set
            {
                btnIdCardAVisibility = value;
                RaisePropertyChanged("BtnIdCardAVisibility");
            }
        }
        private bool btnIdCardBVisibility = true;
        public bool BtnIdCardBVisibility
        {
            get { return btnIdCardBVisibility; }
            set
            {
                btnIdCardBVisibility = value;
                RaisePropertyChanged("BtnIdCardBVisibility");
            }
        }

        /// <summary>
        /// Shows both the rejection reason built in Load and the first failed check in Post.
        /// </summary>
        private string certificateFailReason;
        /// <summary>
        /// 认证失败原因
        /// </summary>
        public string CertificateFailReason
        {
            get { return certificateFailReason; }
            set
            {
                certificateFailReason = value;
                RaisePropertyChanged("CertificateFailReason");
            }
        }

        private string alipayAccount;
        /// <summary>
        /// 支付宝账户
        /// </summary>
        public string AlipayAccount
        {
            get { return alipayAccount; }
            set
            {
                alipayAccount = value;
                RaisePropertyChanged("AlipayAccount");
            }
        }

        private string alipayName;
        /// <summary>
        /// 支付宝账户姓名
        /// </summary>
        public string AlipayName
        {
            get { return alipayName; }
            set
            {
                alipayName = value;
                RaisePropertyChanged("AlipayName");
            }
        }

        /// <summary>
        /// Set only by Load, for a certified record when ViewType is 1.
        /// </summary>
        private bool viewAuthenticationOk;
        /// <summary>
        /// 是否查看认证成功的欧根据，只允许浏览。
        /// </summary>
        public bool ViewAuthenticationOk
        {
            get { return viewAuthenticationOk; }
            set
            {
                viewAuthenticationOk = value;
                RaisePropertyChanged("ViewAuthenticationOk");
            }
        }
        #endregion
        #region 方法
        /// <summary>
        /// The tag selects the slot: 1 is the logo, 2 is ID card A, 3 is ID card B. Any click is
        /// ignored while that slot's upload is still running. An empty path from the file dialog,
        /// meaning nothing was chosen, ends the call with no change.
        /// </summary>
        private void UploadPhoto(PhotoDto photoDto, int tag)
        {
            if (logoUploading && tag == 1)
            {
                return;
            }
            if (IdCardAUploading && tag == 2)
            {
                return;
            }
            if (IdCardBUploading && tag == 3)
            {
                return;
            }
            string filePath = FileDialogHelper.SelectFile(string.Empty, GlobalContext.Current.WebImgFilters, AuthenticationWindow.Current, GlobalContext.MaxPhotoOrProductSize);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                // The FileInfo is built only to check the path. Constructor errors, such as an
                // invalid path, are shown in a message box and stop the upload.
                FileInfo fi = new FileInfo(filePath);
            }
            catch (Exception ex)
            {
                TJMessageBox.Show(AuthenticationWindow.Current, "文件读取出错", ex.Message);
                return;
            }
            // The progress text is reset before the task exists. The ID card buttons are hidden so
            // the slot cannot be clicked again mid-upload.
            if (tag == 1)
            {
                LogoUploadProcess = string.Empty;
            }
            else if (tag == 2)
            {
                IdCardAUploadProcess = string.Empty;
                BtnIdCardAVisibility = false;
            }
            else if (tag == 3)
            {
                IdCardBUploadProcess = string.Empty;
                BtnIdCardBVisibility = false;
            }
            // Both ID card sides are IdCard files; the logo slot is the Logo file.
            StorageFileInfo file = new StorageFileInfo(tag == 1 ? Core.Storage.StorageFileType.Logo : Core.Storage.StorageFileType.IdCard)
            {
                LocalPath = filePath,
                TaskType = CloudTasks.QiniuUploader
            };
            IStorageTask task = null;
            if (tag == 1)
            {
                // Any earlier task for the slot is stopped before the field is pointed at the new
                // task. Progress and completion handlers then see only the new task's tag through
                // that field.
                if (logoUploader != null)
                {
                    logoUploader.Stop();
                }

                LogoUploading = true;

                logoUploader = task = StorageFactory.CreateTask(file.TaskType);
            }
            else if (tag == 2)
            {
                if (idCardAUploader != null)
                {
                    idCardAUploader.Stop();
                }

                IdCardAUploading = true;

                idCardAUploader = task = StorageFactory.CreateTask(file.TaskType);
            }
            else if (tag == 3)
            {
                if (idCardBUploader != null)
                {
                    idCardBUploader.Stop();
                }

                IdCardBUploading = true;
                idCardBUploader = task = StorageFactory.CreateTask(file.TaskType);
            }
            // The tag and handlers are attached before Start so the first progress or completion
            // event reaches the right slot.
            task.Tag = tag;
            task.File = file;
            task.OnCompleted += new TaskCompletedHanlder(Task_OnCompleted);
            task.OnProcessChanged += new TaskProcessChangeHandler(Task_OnProcessChanged);
            // Only the thumbnail is cleared, which hides the old image during the upload. The
            // slot's Id keeps its previous value until Task_OnCompleted sets it.
            photoDto.ThumbnailUrl = "";
            task.Start();
        }


        /// <summary>
        /// The percentage is uploadedBytes / totalBytes * 100, rounded to a whole number with
        /// Math.Round's default rounding, which sends halves to the even neighbour. Example: 1,536
        /// of 4,096 bytes gives 37.5, which rounds to 38, so the text is "38%".
        /// </summary>
        private void Task_OnProcessChanged(IStorageTask sender, long uploadedBytes, long totalBytes, long newBytes)
        {
            string process = string.Format("{0}%", Math.Round(uploadedBytes * 1d / totalBytes * 100d, 0));
            if (sender.Tag == 1)
            {
                LogoUploadProcess = process;
            }
            else if (sender.Tag == 2)
            {
                IdCardAUploadProcess = process;
            }
            else if (sender.Tag == 3)
            {
                IdCardBUploadProcess = process;
            }
        }

        /// <summary>
        /// Clears the slot's busy flag and progress text, then records the result. On success the
        /// slot takes the stored file's PhotoId and shows the local file path as its thumbnail. On
        /// failure Id becomes 0, which Post treats as missing for ID cards. The error text is not
        /// shown.
        /// </summary>
        private void Task_OnCompleted(IStorageTask sender, bool successfully, string error)
        {

            var tag = sender.Tag;
            PhotoDto photoDto = null;
            if (tag == 1)
            {
                LogoUploading = false;
                photoDto = Logo;
                LogoUploadProcess = "";
            }
            else if (tag == 2)
            {
                IdCardAUploading = false;
                photoDto = IdCardAPhotoInfo;
                IdCardAUploadProcess = "";
            }
            else if (tag == 3)
            {
                IdCardBUploading = false;
                photoDto = IdCardBPhotoInfo;
                IdCardBUploadProcess = "";
            }
            if (successfully)
            {
                photoDto.Id = sender.File.PhotoId;
                photoDto.ThumbnailUrl = sender.File.LocalPath;
            }
            else
            {
                photoDto.Id = 0;
                photoDto.ThumbnailUrl = null;
                // The emptied slot shows its upload button again, so the upload can be retried.
                if (tag == 2) BtnIdCardAVisibility = true;
                if (tag == 3) BtnIdCardBVisibility = true;
            }
        }

        /// <summary>
        /// 发布到服务器
        /// </summary>
        private void Post()
        {
            #region 数据检查
            // The checks run in order and stop at the first failure. The message is shown through
            // CertificateFailReason, the same field that shows a rejection reason.
            if (string.IsNullOrEmpty(Name))
            {
                CertificateFailReason = "请输入名称";
                return;
            }
            if (SelectedProvince == null || SelectedCity == null)
            {
                CertificateFailReason = "请选择地区";
                return;
            }
            if (string.IsNullOrEmpty(Address))
            {
                CertificateFailReason = "请输入详细地址";
                return;
            }
            // Only ClientType 2 requires the Alipay fields and both ID card photos. An Id of 0
            // counts as no photo. Other client types skip these three checks.
            if (GlobalContext.ClientType == 2)
            {
                if (string.IsNullOrEmpty(AlipayAccount))
                {
                    CertificateFailReason = "请输入支付宝账户";
                    return;
                }
                if (string.IsNullOrEmpty(AlipayName))
                {
                    CertificateFailReason = "请输入支付宝真实姓名";
                    return;
                }
                if (IdCardAPhotoInfo.Id == 0 || IdCardBPhotoInfo.Id == 0)
                {
                    CertificateFailReason = "请上传完整的身份证照片";
                    return;
                }
            }
            // These checks read the backing fields, which always hold the same values as the bound
            // properties.
            if (string.IsNullOrEmpty(legalPersonName))
            {
                CertificateFailReason = "请输入负责人姓名";
                return;
            }
            if (string.IsNullOrEmpty(workPhoneNumber))
            {
                CertificateFailReason = "请输入通知手机号码";
                return;
            }
            if (string.IsNullOrEmpty(workQQ))
            {
                CertificateFailReason = "请输入QQ号码";
                return;
            }
            #endregion

            //提交之前验证
            string sms = null;
            //已认证是提交修改蓝法
            if (GlobalContext.Current.CustomerInfo.CertifiedStauts != CertifiedStauts.未认证)
            {
                // Any status other than 未认证 requires an SMS code. An empty result, for example
                // from a cancelled dialog, aborts the submit. An unverified customer gets a
                // confirmation box instead, and sms stays null in the request.
                sms = SMSValidateWindow.Show("验证", SendSMSType.修改验证, GlobalContext.Current.CustomerInfo.UserType);
                if (string.IsNullOrEmpty(sms))
                {
                    return;
                }
            }
            else
            {
                //询问确认
                if (TJMessageBox.ShowConfirm(AuthenticationWindow.Current, "确认提交", "确定提交认证资料？") == false)
                {
                    return;
                }
            }

            // The request is built on the UI thread before the task starts, so edits made while it
            // is sending do not change what is submitted.
            UpdateUserInfo updateInfo = new UpdateUserInfo()
             {
                 photoId = this.Logo.Id,
                 address = this.Address,
                 province = this.SelectedProvince.Id,
                 city = this.SelectedCity.Id,
                 idCardAPhotoId = this.IdCardAPhotoInfo.Id,
                 idCardBPhotoId = this.IdCardBPhotoInfo.Id,
                 legalPersonPhoneNumber = LegalPersonPhoneNumber,
                 legalPersonName = this.LegalPersonName,
                 workQQ = this.WorkQQ,
                 workPhoneNumber = this.WorkPhoneNumber,
                 alipayId = AlipayAccount,
                 alipayName = AlipayName,
                 name = Name,
                 sms = sms
             };
            IsExecuting = true;

            Task.Factory.StartNew(() =>
            {
                BoolApiResponse updateResponse = null;
                //获取用户类型
                if (GlobalContext.Current.Customer.UserType == Vallevik.Model.Enums.UserType.影楼)
                {
                    updateResponse = PhotoGrapherService.UpdatePhotoGrapherInfo(updateInfo, GlobalContext.Current.BasicParam);
                }
                else
                {
                    updateResponse = PhotoStudioService.UpdateStudioInfo(updateInfo, GlobalContext.Current.BasicParam);
                }
                // The busy flag is cleared before the result is checked, so it clears on both
                // outcomes.
                IsExecuting = false;
                if (updateResponse.Success)
                {
                    // Success marks both cached records as 待审核. The form is not reloaded or closed
                    // here. A failure shows the error through the Dispatcher and leaves the status
                    // unchanged.
                    GlobalContext.Current.CustomerInfo.CertifiedStauts = CertifiedStauts.待审核;
                    GlobalContext.Current.Customer.CertifiedStauts = CertifiedStauts.待审核;
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                  TJMessageBox.Show(AuthenticationWindow.Current, "提示", updateResponse.Error.Message)));

                }
            });
        }
        #endregion
    }
}
