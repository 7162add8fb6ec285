/*
 * Converts file and folder trees in both directions. A local FolderTask tree becomes the nested
 * OrderFolderInput the API takes. A server OrderFolderDto tree becomes local FolderTask and
 * FileTask objects that all share the same download settings. Both directions recurse through
 * folders and build each child before adding it to its parent.
 */
using Vallevik.Model.Api_Entites;
using static Vallevik.Model.Enums;
using Vallevik.Model.FileModel;

namespace Vallevik.Converter
{
    public class FileModelConverter
    {
        /// <summary>
        /// 本地文件夹对象转换为api实体对象
        /// </summary>
        /// <param name="folderTask">本地文件夹</param>
        public static OrderFolderInput ConvertFolderToApiEntity(FolderTask folderTask)
        {
            // Children are added to the images and folders lists of the new object without a
            // check, so both must already exist.
            OrderFolderInput orderFolderInput = new OrderFolderInput()
            {
                name = folderTask.Name,
            };
            foreach (BaseTaskInfo taskInfo in folderTask.ChildList)
            {
                // FileTask children go to images; any other child is treated as a FolderTask and
                // converted recursively into folders.
                if (taskInfo is FileTask)
                {
                    orderFolderInput.images.Add(ConvertFileToApiEntity(taskInfo as FileTask));
                }
                else
                {
                    orderFolderInput.folders.Add(ConvertFolderToApiEntity(taskInfo as FolderTask));
                }
            }

            return orderFolderInput;
        }

        public static OrderImageInput ConvertFileToApiEntity(FileTask fileTask)
        {
            // Only the name, photo id and size reach the API entity.
            return new OrderImageInput()
            {
                name = fileTask.Name,
                photoId = fileTask.PhotoId,
                size = fileTask.FileSize
            };
        }


        /// <summary>
        /// 服务器文件夹传输对象转换生成本地文件夹对象
        /// </summary>
        /// <param name="isFullImage">是否原图</param>
        /// <param name="folderDto">服务器文件夹数据传输对象</param>
        /// <param name="parentFolder">父级文件夹</param>
        /// <param name="fbType">文件业务类型</param>
        /// <param name="workDicPath">文件在本地的保存地址</param>
        /// <param name="orderFolderName">订单在服务器的文件地址</param>
        public static FolderTask ConvertFolderDtoToLocalEntity(bool isFullImage, OrderFolderDto folderDto,
            FolderTask parentFolder, FileBusinessType fbType, string workDicPath,string orderFolderName)
        {
            // The folder is created first so it can be passed as parent to its children. A folder
            // with subfolder A and images x and y yields ChildList [A, x, y]: subfolders always
            // come before images.
            FolderTask folderTask = new FolderTask(folderDto.name, folderDto.size, parentFolder, fbType);

            foreach (OrderFolderDto folder in folderDto.folders)
            {
                // isFullImage, fbType, workDicPath and orderFolderName are passed down unchanged,
                // so the whole tree shares them.
                FolderTask localFolder = ConvertFolderDtoToLocalEntity(isFullImage, folder, folderTask, fbType,workDicPath,orderFolderName);
                folderTask.ChildList.Add(localFolder);
            }

            foreach (OrderImageDto orderImageDto in folderDto.images)
            {
                FileTask fileTask = ConvertImageDtoToLocalEntity(isFullImage, orderImageDto, folderTask, fbType, workDicPath, orderFolderName);
                folderTask.ChildList.Add(fileTask);
            }

            return folderTask;
        }

        /// <summary>
        /// 服务器文件传输对象转换生成本地文件对象
        /// </summary>
        /// <param name="isFullImage">是否原图</param>
        /// <param name="imgDto">服务器文件数据传输对象</param>
        /// <param name="parentFolder">父级文件夹</param>
        /// <param name="fbType">文件业务类型</param>
        public static FileTask ConvertImageDtoToLocalEntity(bool isFullImage, OrderImageDto imgDto, FolderTask parentFolder, FileBusinessType fbType, string workDicPath, string orderFolderName, string repairName = "")
        {
            // Maps the DTO fields straight into the FileTask, with the two boolean flags fixed to
            // false and repairName empty unless given.
            return new FileTask(isFullImage, imgDto.id,
                imgDto.photoId, imgDto.url,
                imgDto.thumbnailUrl,
                imgDto.name, imgDto.size,
                parentFolder, fbType, imgDto.imageTag, false, false, imgDto.creationTimeString,workDicPath,orderFolderName,repairName);
        }
    }
}
