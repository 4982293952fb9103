/*
 * Exposes the client's file-transfer HTTP API, with every action a POST under api/FileTransfer.
 * Each action builds its response object, hands the work to Operations.FileManagement,
 * DbManagement or ServiceManagement, and calls PopulateResp on the success path. Login is the
 * longest path: it registers this machine with the host when no device is registered yet, hashes
 * the password, checks it with the host, then mirrors the user into the local database and updates
 * its login count. Password change follows the same order, with the host first and local data only
 * afterwards. Failures are reported in the body through ErrorCode and descriptions, not through
 * HTTP status codes.
 */
using EDefter.Entities;
using EDefter.Enums;
using EDefter.Model;
using EDefter.Request;
using EDefter.Response;
using Edefter.Core.FileOperation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using RalraTec.BaseEntities;
using RalraTec.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;

namespace EDefter.Controllers
{
    /// <summary>
    /// The [controller] token makes the base route api/FileTransfer, and the exception middleware
    /// matches those paths to mask login bodies and shorten list responses in its logs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class FileTransferController : ControllerBase
    {
        [HttpPost("RunProcess")]
        public ResponseRunProcess RunProcess(RequestRunProcess _request)
        {
            ResponseRunProcess response = new ResponseRunProcess();

            // The request payload is not read; the action triggers the file-management pass and
            // reports success once that call returns.
            Operations.FileManagement.RunProcess();
            response.PopulateResp();

            return response;
        }

        [HttpPost("CheckIfPathIsValid")]
        public ResponseCheckIfPathIsValid CheckIfPathIsValid(RequestCheckIfPathIsValid _request)
        {
            ResponseCheckIfPathIsValid response = new ResponseCheckIfPathIsValid();

            // Only Path is taken from the request, and the boolean result is returned unchanged.
            response.IsPathValid = Operations.FileManagement.CheckIfPathIsValid(_request.Path);


            response.PopulateResp();

            return response;
        }

        [HttpPost("GetEdefterPathList")]
        public ResponseGetEdefterPathList GetEdefterPathList(RequestGetEdefterPathList _request)
        {
            ResponseGetEdefterPathList response = new ResponseGetEdefterPathList();

            List<PathDTO> edefterPathList = Operations.DbManagement.GetPathList();
            response.EdefterPathList = edefterPathList;
            response.PopulateResp();

            return response;
        }

        [HttpPost("UpdateEdefterPath")]
        public ResponseUpdateEdefterPath UpdateEdefterPath(RequestUpdateEdefterPath _request)
        {
            ResponseUpdateEdefterPath response = new ResponseUpdateEdefterPath();

            // The whole request object goes to the database layer, which decides how the path list
            // is stored.
            Operations.DbManagement.InsertEdefterPathList(_request);

            response.PopulateResp();

            return response;
        }

        [HttpPost("UserLogin")]
        public ResponseUserLogin UserLogin(RequestUserLogin _request)
        {
            ResponseUserLogin response = new ResponseUserLogin();

            // True means no device is registered yet, so the block below builds one and registers
            // it before the credential check.
            bool isDeviceIdValid = Operations.DbManagement.CheckIfDeviceIsNotRegistered();

            if (isDeviceIdValid)
            {
                // This default object is what gets registered on platforms other than Windows and
                // Linux, since only those two branches fill in device details.
                Device device = new Device();

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    device = Operations.FileManagement.CreateDeviceObj();
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    device = Operations.FileManagement.CreateDeviceObjForLinux();
                }

                // The host must accept the device first; the client-side registration runs only
                // after ErrorCode 0, so a host failure skips it.
                ResponseRegisterDevice responseRegisterClient = Operations.ServiceManagement.RegisterDeviceInHost(device);

                if (responseRegisterClient.ErrorCode == 0)
                {
                    Operations.FileManagement.RegisterDeviceInClient(device);
                }
                else
                {
                    // Returning here means no credential check is attempted without a registered
                    // device.
                    response.ErrorCode = 1;
                    response.ErrorDescription = "Device Registration has failed!";
                    response.ErrorDescriptionUI = "Device Registration has failed!";
                    return response;
                }
            }

            // The device id is read after any registration above, so the order of these two blocks
            // matters.
            string deviceId = Operations.DbManagement.GetDeviceId();
            // The plain password is used only to compute this hash; the host check, the local
            // lookup and the local insert all receive the hash.
            string userPassword = Operations.FileManagement.CalculateStringHash(_request.UserPassword);

            ResponseCheckUser responseCheck = Operations.ServiceManagement.CheckUser(_request.VKN, userPassword, deviceId);

            if (responseCheck.ErrorCode == 0)
            {
                // A user the host accepts but the local table lacks is inserted, so local rows
                // follow host-approved VKN and hash pairs.
                if(!Operations.DbManagement.CheckIfUserExist(_request.VKN, userPassword))
                {
                    Operations.DbManagement.InsertUser(_request.VKN, userPassword);
                }

                User insertedUser = Operations.DbManagement.UpdateLoginCount(_request.VKN, userPassword);

                // The flag is 1 only when the updated count is exactly 1, e.g. a count of 1 gives
                // 1 and a count of 2 gives 0.
                response.IsUserFirstLogin = insertedUser.LoginCount == 1 ? 1 : 0;

                response.PopulateResp();
            }
            else
            {
                // The same message covers every non-zero host code, so the caller cannot tell
                // which check failed.
                response.ErrorCode = 1;
                response.ErrorDescription = "Invalid UserName or Password";
                response.ErrorDescriptionUI = "Invalid UserName or Password";
            }

            return response;
        }

        [HttpPost("ChangeUserPass")]
        public ResponseChangeUserPass ChangeUserPass(RequestChangeUserPass _request)
        {
            ResponseChangeUserPass response = new ResponseChangeUserPass();

            // Both passwords are hashed as in UserLogin, so the old hash matches the value that
            // UserLogin sent to the host and stored locally.
            string oldPassword = Operations.FileManagement.CalculateStringHash(_request.UserPassword);
            string newPassword = Operations.FileManagement.CalculateStringHash(_request.NewUserPassword);

            // The host is updated first and the local copy changes only after the host returns
            // ErrorCode 0, which keeps the client from moving ahead of the host.
            ResponseBase responseChangePass = Operations.ServiceManagement.CallUpdateUserPassInHost(_request.UserName, oldPassword, newPassword);

            if (responseChangePass.ErrorCode == 0)
            {
                Operations.DbManagement.UpdateUserPassInClient(_request.UserName, oldPassword, newPassword);
                response.PopulateResp();
            }
            else
            {
                // The host's code and description are passed through, and the UI text reuses
                // ErrorDescription.
                response.ErrorCode = responseChangePass.ErrorCode;
                response.ErrorDescription = responseChangePass.ErrorDescription;
                response.ErrorDescriptionUI = responseChangePass.ErrorDescription;
            }

            return response;
        }


        [HttpPost("GetEdefterList")]
        public ResponseGetEdefterList GetEdefterList(RequestGetEdefterList _request)
        {
            ResponseGetEdefterList response = new ResponseGetEdefterList();

            // One context serves the database-backed calls below and is disposed when the block
            // exits, including through the return inside it.
            using (EDefterDbContext _context = new EDefterDbContext())
            {
                // Seeded with the current time and passed by ref, so CallGetHostEdefterList can
                // replace it.
                DateTime lastRequestDate = DateTime.Now;
                Device device = Operations.DbManagement.GetDevice();



                // The device's MAC address identifies this client to the host when its list is
                // fetched.
                HostEdefterListServerResp responseHostEdefterList = Operations.ServiceManagement.CallGetHostEdefterList(_context, device.MacAdress, ref lastRequestDate);
                List<EdefterObj> clientEdefterList = Operations.DbManagement.GetClientEdefterList(_context);
                // Host-ready entries pass through the database layer before they are merged with
                // the client's own list.
                List<EdefterObj> readyHostEdefterList = Operations.DbManagement.GetReadyHostEdefter(_context, responseHostEdefterList.HostReadyEdefterList);
                List<EdefterObj> unionList = Operations.DbManagement.UnionLists(clientEdefterList, readyHostEdefterList);

                // TotalCount is taken from the merged list, not from either source list.
                response.TotalCount = unionList.Count();
                response.Data = unionList;
                response.PopulateResp();
                return response;
            }
        }

        [HttpPost("GetQueuedLogList")]
        public ResponseGetQueueLogList GetQueuedLogList(RequestGetQueueLogList _request)
        {
            ResponseGetQueueLogList response = new ResponseGetQueueLogList();

            using (EDefterDbContext _context = new EDefterDbContext())
            {
                List<QueueLog> queueLogList = Operations.DbManagement.GetQueueLogList(_context);

                response.TotalCount = queueLogList.Count();
                response.QueueLogList = queueLogList;
                response.PopulateResp();
                return response;
            }
        }

        [HttpPost("UpdateZipFormatList")]
        public ResponseUpdateZipFormatList UpdateZipFormatList(RequestUpdateZipFormatList _request)
        {
            ResponseUpdateZipFormatList response = new ResponseUpdateZipFormatList();

            // Only the ZipFormatList part of the request is used.
            Operations.DbManagement.UpdateZipFormatList(_request.ZipFormatList);

            response.PopulateResp();

            return response;
        }

        [HttpPost("GetZipFormatList")]
        public ResponseGetZipFormatList GetZipFormatList(RequestGetZipFormatList _request)
        {
            ResponseGetZipFormatList response = new ResponseGetZipFormatList();

            List<ZipFormat> zipFormatList = Operations.DbManagement.GetZipFormatList();
            response.zipFormatList = zipFormatList;
            response.PopulateResp();

            return response;
        }
    }
}
