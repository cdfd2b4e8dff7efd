/*
 * Inserts rows into tblScheduledMessages and reads them back through PushNotification. The
 * delivered column is stored as NULL or a comma-separated MAC list. GetMessages returns the rows,
 * and once it has been called, a later insert raises onNewMessage with the current list. MarkRead
 * adds this machine's MAC to a message's delivered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace DaldaVio.Tests
{
    public class PushNotificationTests : DatabaseTest
    {
        /// <summary>
        /// Single throws unless exactly one message has the header, so each test uses a Guid
        /// header.
        /// </summary>
        private static PushNotification Message(List<PushNotification> messages, string header)
        {
            return messages.Single(m => m.MHeader == header);
        }

        [Fact]
        public void MessagesAreReadWithTheirDeliveredList()
        {
            string header = Guid.NewGuid().ToString();
            Sql("insert into tblScheduledMessages values(@p0,'Body','http://127.0.0.1/more',NULL,getdate())", header + "-new");
            Sql("insert into tblScheduledMessages values(@p0,'Body','http://127.0.0.1/more','AABBCC,DDEEFF',getdate())", header + "-sent");

            List<PushNotification> messages = new PushNotification().GetMessages();
            // A NULL delivered column reads back as null, not as an empty array.
            Assert.Null(Message(messages, header + "-new").MDeleveredTos);
            Assert.Equal(new[] { "AABBCC", "DDEEFF" }, Message(messages, header + "-sent").MDeleveredTos);
            Assert.Equal("Body", Message(messages, header + "-sent").MBody);
        }

        [Fact]
        public void NewMessageRaisesOnNewMessage()
        {
            var push = new PushNotification();
            var received = new List<PushNotification>();
            var raised = new ManualResetEventSlim();
            // The handler is attached before GetMessages runs, so a message inserted afterwards
            // can raise it.
            push.onNewMessage += messages => { received = messages; raised.Set(); };
            push.GetMessages();

            string header = Guid.NewGuid().ToString();
            Sql("insert into tblScheduledMessages values(@p0,'Body','',NULL,getdate())", header);

            // The event may fire late, so the test waits up to 30 seconds for it.
            Assert.True(raised.Wait(TimeSpan.FromSeconds(30)));
            Assert.Contains(received, m => m.MHeader == header);
        }

        [Fact]
        public void MarkReadAddsThisMachine()
        {
            string header = Guid.NewGuid().ToString();
            Sql("insert into tblScheduledMessages values(@p0,'Body','','AABBCC',getdate())", header);
            PushNotification.MarkRead(Message(new PushNotification().GetMessages(), header));

            // This machine's MAC is appended after the addresses already listed.
            Assert.Equal(new[] { "AABBCC", PushNotification.GetMacAddress() }, Message(new PushNotification().GetMessages(), header).MDeleveredTos);
        }
    }
}
