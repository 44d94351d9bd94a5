/*
 * Runs QRService against a local PyrusServer, which checks the credentials and records each task
 * it creates, so both the QR text and the task's fields are checked.
 */
using System.Linq;
using Pyrus;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin;
using Xunit;

public class QRServiceTests
{
    [Fact]
    public void GetQR_CreatesTheTaskAndGivesItsChatAddress()
    {
        using (var server = new PyrusServer("bot@restaurant", "key"))
        {
            string qr = new QRService(server.AuthUrl, "bot@restaurant", "key", "crm-42", "Ресторан «Берёзка»").GetQR();

            Assert.Equal("https://helpy.pyrus.com/helpy/2315062/1/crm-42", qr);
            var task = Assert.Single(server.Tasks);
            Assert.Equal(2315062, task.FormId);
            Assert.Equal("crm-42", task.Fields["accountid"]);
            Assert.Equal("Ресторан «Берёзка»", task.Fields["accountname"]);
        }
    }

    [Fact]
    public void GetQR_WithRefusedCredentials_GivesNullAndNoTask()
    {
        using (var server = new PyrusServer("bot@restaurant", "key"))
        {
            // The server answers the wrong key with 401, WebClient throws, and GetQR returns null
            // before any task request is sent.
            Assert.Null(new QRService(server.AuthUrl, "bot@restaurant", "wrong", "crm-42", "Ресторан").GetQR());
            Assert.False(server.Tasks.Any());
        }
    }
}
