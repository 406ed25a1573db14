using System;

using Xunit;

namespace TrackIt.Business.COMInterop.Tests
{
    public class SmokeTests : InteropTestBase
    {
        [Fact]
        public void CreateReadCloseIncident()
        {
            Login();
            IWorkOrderWrapper wrapper = Interop.GetWorkOrderWrapperFactory().CreateIncidentWrapper();
            wrapper.Summary = "Printer jammed";
            wrapper.Type = "Hardware";
            wrapper.UDFDate1 = new DateTime(2026, 1, 2);
            wrapper.UDFDouble1 = 2.5;
            wrapper.UDFString2 = "s2";
            int id = Interop.CreateWorkOrder(wrapper, "It is jammed", "a.txt", ToComArray(new byte[] { 1, 2, 3 }));
            wrapper.Dispose();

            IWorkOrderWrapper read = Interop.GetWorkOrder(id, false);
            Assert.Equal("Printer jammed", read.Summary);
            Assert.Equal("It is jammed", read.Description);
            Assert.Equal(new DateTime(2026, 1, 2), read.UDFDate1);
            Assert.Equal(2.5, read.UDFDouble1);
            Assert.True(read.IsIntegerNull(read.UDFInteger1));
            Assert.Equal("s2", read.UDFString2);
            Assert.Single(read.AttachmentInfos);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])Interop.GetWorkOrderAttachment(id, "a.txt"));
            read.Dispose();

            Interop.AddTechnicianWorkOrderNote(id, "tech note", true);
            Interop.CloseIncident(id, null);
            Assert.True(Interop.IsWorkorderClosed(id));
            Assert.Equal(id, Interop.SendEmail(null, "a@example.com", "s", "b") > 0 ? id : -1);
        }
    }
}
