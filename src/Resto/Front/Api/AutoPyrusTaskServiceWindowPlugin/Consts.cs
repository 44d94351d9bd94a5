/*
 * Groups constants under Consts.Settings: QrTemplate is a link with braced placeholders, and the
 * rest are fixed names, an endpoint and a numeric form id.
 */
namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    public static class Consts
    {
        public static class Settings
        {
            /// <summary>
            /// Braced parts are placeholders that QRService fills in.
            /// </summary>
            public const string QrTemplate = "https://helpy.pyrus.com/helpy/{formId}/{taskId}/{crmId}";
            public const string FormName = "Ресторан";
            public const string AccountIdFieldName = "accountid";
            public const string AccountNameFieldName = "accountname";
            public const string PyrusAuthUrl = "https://accounts.pyrus.com/api/v4/auth";
            public const int AssistantFormId = 2315062;
        }
    }
}
