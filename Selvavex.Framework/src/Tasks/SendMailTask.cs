/*
 * Turns newly inserted comments into notification mails and sends them in batches on the task's
 * schedule. The constructor reads the SMTP settings from its TaskConfigurationElement and
 * subscribes Comment_Saved to Comment.Saved. The handler builds messages for the blog's
 * administrators and for users named in a leading @mention, then queues them with AddAction. Run
 * later takes the queued messages from Actions and sends them through one SmtpClient configured
 * from those settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using System.Net.Mail;
using Selvavex.Framework.Configurations;
using Selvavex.Framework.Models;
using Selvavex.Framework.Extensions;
using Selvavex.Framework.Memberships;

namespace Selvavex.Framework.Tasks
{
    public class SendMailTask : BaseTask<MailMessage>
    {
        private string smtpHost;
        private int smtpPort;
        private string smtpUser;
        private bool enableSSL;
        private string smtpPassword;


        public SendMailTask(TaskConfigurationElement element)
            : base(element)
        {
            smtpHost = element.Settings["smtpHost"];
            // A missing or non-numeric smtpPort falls back to 25.
            if (!Int32.TryParse(element.Settings["smtpPort"], out smtpPort))
            {
                smtpPort = 25;
            }
            smtpUser = element.Settings["smtpUser"];
            smtpPassword = element.Settings["smtpPassword"];
            // Only text that bool.TryParse accepts, such as true or False, can enable SSL;
            // anything else, or a missing key, leaves it off.
            if (!bool.TryParse(element.Settings["enableSSL"], out enableSSL))
            {
                enableSSL = false;
            }
            // This subscription is what feeds this task's queue. Each instance constructed adds
            // one more handler.
            Selvavex.Framework.Models.Comment.Saved += new EventHandler<SavedEventArgs>(Comment_Saved);
        }

        private void Comment_Saved(object sender, SavedEventArgs e)
        {
            // Only SaveAction.Insert reaches the code below; updates, deletes and any other action
            // return without mailing.
            switch (e.Action)
            {
                case SaveAction.Insert:
                    break;
                case SaveAction.Update:
                    return;
                case SaveAction.Delete:
                    return;
                default:
                    return;
            }
            var comment = sender as Comment;
            if (comment != null)
            {
                Blogger blogger = HostInfo.Current.GetBloggerById(comment.BlogId);
                Post post = blogger.GetPostById(comment.PostId);

                //当需要发送邮件时
                if (blogger.CommentNotificationEnabled && !comment.IsBlogAuthor && comment.Type == Models.Helper.CommentType.Comment)
                {

                    #region 发送给注册博主
                    // Administrators are mailed only when the blog has comment notification on,
                    // the comment is not by the blog's author and it is a plain comment.
                    // Administrator names with no membership user are skipped.
                    IList<string> adminMails = new List<string>();
                    foreach (var item in blogger.GetAdministrators())
                    {

                        var user = Membership.GetUser(item);
                        if (user != null)
                            adminMails.Add(Membership.GetUser(item).Email);
                    }
                    if (adminMails.Count > 0)
                    {

                        //发送邮件
                        string body = @"<p>您好,您的博客文章<a href={PostUrl}>{PostTitle}</a>有新的回复，回复内容如下，请及时查看:<br/>标题:<a href={CommentUrl}>{CommentTitle}</a><br/>用户:{CommentAuthor}{IsAnonymous}<br/>{CommentContent}</p>";

                        // RegexFormat fills each {Name} of the body from the property of this
                        // anonymous object with that name, so {PostUrl} becomes the post's
                        // absolute link. The property names must match the placeholders.
                        var arg = new
                        {
                            PostUrl = HostInfo.Current.GetAbsoluteLink(post.RelativeLink),
                            PostTitle = post.Title,
                            CommentTitle = comment.Title,
                            CommentUrl = HostInfo.Current.GetAbsoluteLink(comment.RelativeLink),
                            CommentAuthor = comment.Author,
                            IsAnonymous = comment.IsAnonymouse ? "匿名用户" : "注册用户",
                            CommentContent = comment.Content,
                        };
                        //使用Regex匹佩并替换body内容
                        AddAction(BuildMailMessage(comment.Email, adminMails.ToArray<string>(), "新留言通知", body.RegexFormat(arg)));
                    }
                    #endregion

                }

                #region 发送给@提及的用户

                //去掉留言前边的<p>号
                var tmp = comment.Content.TrimEnd().ToLower();


                // Content was lowercased and trimmed at the end only. Text that starts with @,
                // after an optional <p>, counts as a mention, but leading whitespace stops the
                // match.
                if (tmp.StartsWith("<p>"))
                    tmp = tmp.Remove(0, 3);

                if (tmp.StartsWith("@") && tmp.Contains(":"))    //有没有@XXX这个标记，且有没有:结尾
                {
                    // Trace: <p>@alice,bob: hi</p> becomes @alice,bob: hi</p>, and the text
                    // between the @ and the first colon, alice,bob, is split on commas into alice
                    // and bob. Names are not trimmed, so a space after a comma stays in the next
                    // name.
                    tmp = tmp.Substring(1, tmp.IndexOf(':') - 1);

                    var users = tmp.Split(',');
                    IList<string> mentionedMails = new List<string>();
                    foreach (var item in users)
                    {
                        var user = Membership.GetUser(item);
                        // Only users found by Membership whose address contains @ are mailed; if
                        // none remain, no message is queued.
                        if (user != null && !string.IsNullOrEmpty(user.Email) && user.Email.Contains("@"))
                            mentionedMails.Add(user.Email);
                    }
                    if (mentionedMails.Count > 0)
                    {

                        string mentionBody =
                        @"<p>您好,{CommentAuthor}在博客文章<a href={PostUrl}>{PostTitle}</a>中有给您的留言,请点击链接查看.:<br/>标题:<a href={CommentUrl}>{CommentTitle}</a><br/>用户:{CommentAuthor}{IsAnonymous}<br/>{CommentContent}<hr/>本邮件通过博客堂@me功能发送，在留言中您只需要输入""@[注册用户姓名]:""即可将留言发送给该用户注册的邮件地址，<b>注意</b>:所有符号请使用半角符号</p>";
                        var arg = new
                        {
                            PostUrl = HostInfo.Current.GetAbsoluteLink(post.RelativeLink),
                            PostTitle = post.Title,
                            CommentTitle = comment.Title,
                            CommentUrl = HostInfo.Current.GetAbsoluteLink(comment.RelativeLink),
                            CommentAuthor = comment.Author,
                            IsAnonymous = comment.IsAnonymouse ? "匿名用户" : "注册用户",
                            CommentContent = comment.Content,
                        };
                        //使用Regex匹佩并替换body内容
                        AddAction(BuildMailMessage(comment.Email, mentionedMails.ToArray<string>(), "博客堂新留言通知", mentionBody.RegexFormat(arg)));

                    }

                }
                #endregion

            }



        }
        public static MailMessage BuildMailMessage(string replyto, string[] to, string subject, string body)
        {
            MailMessage mail = new MailMessage();
            mail.Body = body;
            mail.Subject = subject;
            foreach (string s in to)
            {
                // Each recipient is parsed by MailAddress, which throws FormatException on a
                // malformed address.
                mail.To.Add(new MailAddress(s));
            }
            // An empty reply address is replaced by a fixed one. The resulting address is set as
            // both From and ReplyTo, so the commenter's address appears as the sender.
            if (string.IsNullOrEmpty(replyto))
                replyto = "no-reply@mail.example";
            mail.From = mail.ReplyTo = new MailAddress(replyto);
            mail.IsBodyHtml = true;
            return mail;
        }

        protected override void Run()
        {
            // Sending happens only when the base class's OverLimited reports true. Actions is read
            // once into a local array, and an empty batch returns before any SmtpClient is
            // created.
            if (OverLimited())
            {
                var actions = Actions;
                if (actions.Length == 0) return;

                using (SmtpClient client = new SmtpClient())
                {
                    client.Host = smtpHost;
                    client.Port = smtpPort;
                    client.EnableSsl = enableSSL;
                    client.Credentials = new System.Net.NetworkCredential(smtpUser, smtpPassword);


                    foreach (MailMessage msg in actions)
                    {
                        // Each message is sent on its own, so a failure is written to the error
                        // output and the loop goes on with the next message.
                        try
                        {
                            lock (client)
                                client.Send(msg);
                        }
                        catch (Exception e)
                        {
                            // A refused or unsent mail goes to the host's output, as a failed task run does.
                            Console.Error.WriteLine(e);
                        }
                    }
                }

            }
        }


    }
}
