// Stand-in for the ERP host's Web API client: no network. Each call is recorded in Calls.
// ValidateLogin answers a successful login, Push answers success with one new bill and Save
// answers success, unless a test set FailNext to a method's name: then that method's next call
// answers a failure.
// The bill a push makes has the Id that counts up from 1 in each run (Reset starts it again)
// and the Number "BILL" followed by that Id in six digits: the first push makes Id 1, BILL000001.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.WebApi.Client
{
    /// <summary>One call: the method, the form (the data centre for a login) and the data sent.</summary>
    public class ApiCall
    {
        public ApiCall(string method, string formId, string data)
        {
            Method = method;
            FormId = formId;
            Data = data;
        }

        public string Method { get; }
        public string FormId { get; }
        public string Data { get; }
    }

    public class K3CloudApiClient
    {
        public static readonly List<ApiCall> Calls = new List<ApiCall>();
        public static string FailNext { get; set; }
        private static int lastId;

        public K3CloudApiClient(string serverUrl)
        {
        }

        public static void Reset()
        {
            Calls.Clear();
            lastId = 0;
        }

        public string ValidateLogin(string dbId, string userName, string password, int lcid)
        {
            Calls.Add(new ApiCall("ValidateLogin", dbId, userName));
            return new JObject { ["LoginResultType"] = Failing("ValidateLogin") ? 0 : 1 }.ToString();
        }

        public string Push(string formId, string data)
        {
            Calls.Add(new ApiCall("Push", formId, data));
            if (Failing("Push"))
            {
                return Failure("push refused");
            }
            lastId++;
            return Success(new JArray(new JObject { ["Id"] = lastId, ["Number"] = "BILL" + lastId.ToString("000000") }));
        }

        public string Save(string formId, string data)
        {
            Calls.Add(new ApiCall("Save", formId, data));
            return Failing("Save") ? Failure("save refused") : Success(new JArray());
        }

        private static bool Failing(string method)
        {
            if (FailNext != method)
            {
                return false;
            }
            FailNext = null;
            return true;
        }

        private static string Success(JArray entities) => Answer(true, new JArray(), entities);

        private static string Failure(string message) => Answer(false, new JArray(new JObject { ["Message"] = message }), new JArray());

        private static string Answer(bool success, JArray errors, JArray entities) => new JObject
        {
            ["Result"] = new JObject
            {
                ["ResponseStatus"] = new JObject { ["IsSuccess"] = success, ["Errors"] = errors, ["SuccessEntitys"] = entities }
            }
        }.ToString();
    }
}
