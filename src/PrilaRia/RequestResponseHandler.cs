/*
 * Matches asynchronous server replies to requests by a numeric request id. RegisterOperation
 * assigns the next id, writes it into the parameter dictionary passed by ref, and records the
 * callbacks; it sends nothing itself. OnOperationResponse finds the record by id, removes it and
 * runs its response callback. CancelAllRunningRequests drops every record and runs each cancel
 * callback.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

using log4net;
using Promises;
using TalGame.Common;

namespace PrilaRia
{
    class RequestResponseHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RequestResponseHandler));

        /// <summary>
        /// Starts at 1 and only increases, so ids stay unique within a handler until the counter
        /// wraps past int.MaxValue.
        /// </summary>
        private int nextFreeRequestId = 1;
        private UKList<RunningRequest> runningRequests = new UKList<RunningRequest>();

        public bool IsRequestRunning { get { return runningRequests.Count > 0; } }

        public void CancelAllRunningRequests()
        {
            if (runningRequests.Count > 0)
            {
                // Snapshot and clear before running cancel callbacks, so a callback that registers
                // a new request neither disturbs this loop nor gets its new request cancelled.
                var backup = runningRequests.ToArray();
                runningRequests.Clear();
                for (int i = 0; i < backup.Length; i++)
                {
                    if (backup[i].OnCancel != null)
                    {
                        backup[i].OnCancel();
                    }
                }
            }
        }

        public void OnOperationResponse(OperationResponse operationResponse)
        {
            if (operationResponse.Parameters == null)
            {
                return;
            }

            object requestIdObj;

            // Responses without a RequestId, or whose id has no record because it was already
            // answered or cancelled, are ignored.
            if (operationResponse.Parameters.TryGetValue((byte)ParameterCode.RequestId, out requestIdObj))
            {
                // Unboxing requires the id to be stored as an int; any other numeric type throws.
                int requestId = (int)requestIdObj;

                for (int i = 0; i < runningRequests.Count; i++)
                {
                    if (runningRequests[i].RequestId == requestId)
                    {
                        var request = runningRequests[i];
                        // The record is removed before its callback runs. The callback can then
                        // register new requests without shifting this loop, and a duplicate reply
                        // with the same id finds nothing.
                        runningRequests.RemoveAt(i);
                        request.OnResponse(operationResponse);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the callback overload in a promise: return code 0 resolves, any other code rejects
        /// with the response, and cancellation rejects with no value. Exceptions thrown by promise
        /// handlers are logged rather than propagated.
        /// </summary>
        public Deferred<OperationResponse> RegisterOperation(Game game, OperationCode operationCode, ref Dictionary<byte, object> parameter)
        {
            var result = new Deferred<OperationResponse>();
            RegisterOperation(game, operationCode, ref parameter, (r) =>
            {
                if (r.ReturnCode == 0)
                {
                    try
                    {
                        result.Resolve(r);
                    }
                    catch (Exception e)
                    {
                        if (log.IsErrorEnabled)
                        {
                            log.Error(String.Format( "resolve of OperatoinCode {0} failed",operationCode), e);
                        }
                    }
                }
                else
                {
                    try
                    {
                        result.Reject(r);
                    }
                    catch (Exception e)
                    {
                        if (log.IsErrorEnabled)
                        {
                            log.Error(String.Format("reject of OperatoinCode {0} failed",operationCode), e);
                        }
                    }
                }
            }, () =>
            {
                try
                {
                    result.Reject();
                }
                catch (Exception e)
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error(String.Format("reject of OperatoinCode {0} failed", operationCode), e);
                    }
                }
            });
            return result;
        }

        public void RegisterOperation(Game game, OperationCode operationCode, ref Dictionary<byte, object> parameter, Action<OperationResponse> responseCallback, Action cancelCallback)
        {
            // When disconnected, the cancel callback runs at once, and no id is consumed and no
            // record kept.
            if (game.Peer.PeerState == PeerStateValue.Disconnected)
            {
                if (cancelCallback != null)
                {
                    cancelCallback();
                }
                return;
            }

            var requestId = nextFreeRequestId;
            nextFreeRequestId++;

            if (parameter == null)
            {
                // A null dictionary is replaced with a new one, which the caller sees through the
                // ref parameter.
                parameter = new Dictionary<byte, object>();
            }

            parameter[(byte)ParameterCode.RequestId] = requestId;

            var runningRequest = new RunningRequest();
            runningRequest.RequestId = requestId;
            runningRequest.OnCancel = cancelCallback;
            runningRequest.OnResponse = (operationResponse) => responseCallback(operationResponse);

            runningRequests.Add(runningRequest);
        }
    }

    public class RunningRequest
    {
        public int RequestId;
        public Action<OperationResponse> OnResponse;
        public Action OnCancel;
    }

}
