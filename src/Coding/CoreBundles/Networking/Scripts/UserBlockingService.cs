/*
 * Wraps a block-list HTTP endpoint. BlockUser posts a JSON body naming the source user, target
 * user and type, and RemoveBlock deletes with the same kind of body. GetListOfBlockedUsers reads
 * back the blocked user ids for a source user. Each call rethrows any failure as an APIException
 * with the original error as its inner exception. Stop cancels the token source that was passed
 * in.
 */
using Fidelity.Authentication;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class UserBlockingService
    {
        private CancellationTokenSource cancellationTokenSource;

        private IHttpClient httpClient;

        private string url;
        
        public UserBlockingService(CancellationTokenSource tokenSource, IHttpClient httpClient, string url) {
            Debug.Log("[UserBlockingService] Starting network service");
            
            this.cancellationTokenSource = tokenSource;

            this.httpClient = httpClient;

            this.url = url;
        }

        public void Stop() {
            Debug.Log("[UserBlockingService] Stopping network service");
            
            cancellationTokenSource.Cancel();
        }

        public async Task BlockUser(string sourceUserId, string targetUserId, string blockType = "block") {
            BlockUserRequest blockUserRequest = new BlockUserRequest(sourceUserId, targetUserId, blockType);
            // JsonUtility serializes the public fields, so the body's keys are sourceUserId,
            // targetUserId and type.
            string jsonString = JsonUtility.ToJson(blockUserRequest);

            try
            {
                await httpClient.DoPost(url, jsonString, null);
            }catch(Exception e)
            {
                throw new APIException("[UserBlockingService] Failed to block user", e);
            }
        }

        public async Task<List<string>> GetListOfBlockedUsers(string sourceUserId) {
            string responseJsonString;

            try
            {
                // The source id is sent in a source_user_id query parameter on the same url used
                // for posts and deletes.
                responseJsonString = await httpClient.DoGet(url + "?source_user_id=" + sourceUserId, null);

                // Parsing happens inside the try, so malformed JSON also comes out as an
                // APIException.
                BlockedUsersList responseObject = JsonUtility.FromJson<BlockedUsersList>(responseJsonString);

                return responseObject.blockedUsers;
            }catch(Exception e)
            {
                throw new APIException("[UserBlockingService] Failed to get list of blocked users", e);
            }
        }

        public async Task RemoveBlock(string sourceUserId, string targetUserId, string blockType = "block") {
            BlockUserRequest blockUserRequest = new BlockUserRequest(sourceUserId, targetUserId, blockType);
            string jsonString = JsonUtility.ToJson(blockUserRequest);

            try
            {
                await httpClient.DoDelete(url, jsonString, null);
            }catch(Exception e)
            {
                throw new APIException("[UserBlockingService] Failed remove user from block list", e);
            }
        }

        /// <summary>
        /// The shared body for BlockUser and RemoveBlock; both default type to "block".
        /// </summary>
        public class BlockUserRequest
        {
            public string sourceUserId;
            public string targetUserId;

            // Possible values:
            // "block", "report"
            public string type;

            public BlockUserRequest(string sourceUserId, string targetUserId, string type) {
                this.sourceUserId = sourceUserId;
                this.targetUserId = targetUserId;
                this.type = type;
            }
        }

        /// <summary>
        /// Mirrors the GET response; its field name must match the JSON key for JsonUtility to fill
        /// it.
        /// </summary>
        private class BlockedUsersList
        {
            // List of Ids
            public List<string> blockedUsers;
        }
    }

    /// <summary>
    /// The exception this service throws for HTTP and parsing failures; the two-argument form keeps
    /// the cause.
    /// </summary>
    public class APIException : Exception
    {
        public APIException(string details) : base(details)
        {
        }

        public APIException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
