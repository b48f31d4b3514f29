/*
 * Sends plain-text mail with optional file attachments through an SMTP server using MailKit. The
 * constructor stores the server and credential settings. SendMail checks that host, user name and
 * password are set, builds a multipart/mixed message with the text body first and one base64 part
 * per file, then passes it to SendMessage. Attachment files stay open only until sending returns
 * and are closed in a finally block. Failures inside SendMessage while connecting, authenticating
 * or sending are logged through the ILogger and are not rethrown to the caller.
 */
using MailKit.Net.Smtp;
using ZALRIRO.Common.Utils;
using Microsoft.Extensions.Logging;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Common.Utils
{
    public class EMailHelper
    {
        private readonly string _host;
        private readonly int _port;
        private readonly string _username;
        private readonly string _password;
        private readonly string _sendername;
        /// <summary>
        /// Resolved from Services once per instance, at construction.
        /// </summary>
        private readonly ILogger _log = Services.Get<ILogger>();

        public EMailHelper(string host, int port, string userName, string password, string sendername)
        {
            _host = host;
            _port = port;
            _username = userName;
            _password = password;
            _sendername = sendername;
        }

        public void SendMail(string toAddress, string subject, string text, System.Collections.Generic.List<string> fileAttachmentPaths = null,string cc=null,string bcc=null)
        {
            if (string.IsNullOrEmpty(_host))
                throw new ArgumentException("Email host is not set");

            if (string.IsNullOrEmpty(_username))
                throw new ArgumentException("Email user name is not set");

            if (string.IsNullOrEmpty(_password))
                throw new ArgumentException("Email user password is not set");

            var message = new MimeMessage();
            // The sender name is used as the address itself, with an empty display name, for both
            // Sender and From.
            message.Sender = new MailboxAddress("", _sendername);
            message.From.Add(new MailboxAddress("", _sendername));
            message.To.Add(new MailboxAddress("", toAddress));
            message.Subject = subject;

            // Cc and Bcc each take a single address; null or empty leaves them out.
            if (!string.IsNullOrEmpty(cc))
            {
                message.Cc.Add(new MailboxAddress("", cc));
            }
            if (!string.IsNullOrEmpty(bcc))
            {
                message.Bcc.Add(new MailboxAddress("", bcc));
            }


            var bodyPart = new MimeKit.TextPart("plain")
            {
                Text = text
            };

            var multipart = new MimeKit.Multipart("mixed");
            multipart.Add(bodyPart);

            var attachmentStreams = new List<Stream>();
            try
            {
                if (fileAttachmentPaths != null)
                {
                    foreach (var fileAttachmentPath in fileAttachmentPaths)
                    {
                        // A missing or unreadable path throws here, before anything is sent;
                        // streams already opened are still closed by the finally block.
                        var attachmentStream = File.OpenRead(fileAttachmentPath);
                        attachmentStreams.Add(attachmentStream);
                        var attachment = new MimeKit.MimePart
                        {
                            Content = new MimeKit.MimeContent(attachmentStream),
                            ContentDisposition = new MimeKit.ContentDisposition(MimeKit.ContentDisposition.Attachment),
                            ContentTransferEncoding = MimeKit.ContentEncoding.Base64,
                            FileName = Path.GetFileName(fileAttachmentPath)
                        };

                        multipart.Add(attachment);
                    }
                }

                message.Body = multipart;
                SendMessage(message);
            }
            finally
            {
                foreach (var attachmentStream in attachmentStreams)
                    attachmentStream.Dispose();
            }
        }

        private void SendMessage(MimeMessage messageToSend)
        {
            try
            {
                using (var client = new SmtpClient())
                {
                    // Removing XOAUTH2 and NTLM leaves only the server's other mechanisms for the
                    // user name and password login.
                    client.AuthenticationMechanisms.Remove("XOAUTH2");
                    client.AuthenticationMechanisms.Remove("NTLM");

                    // Auto uses implicit TLS on port 465 and STARTTLS on other ports when the
                    // server offers it.
                    client.Connect(_host, _port, MailKit.Security.SecureSocketOptions.Auto);
                    client.Authenticate(_username, _password);
                    client.Send(messageToSend);
                    client.Disconnect(true);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error happened when trying to send email.");
            }
        }
    }
}
