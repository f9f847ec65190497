/*
 * Wraps a LoginRequest in a ResponseEnvelope so it can be read from text and written back out.
 * Load runs the base TryParse, and only when that succeeds does ParseContent copy values from
 * jsonp into Content, creating a new request first if Content is null. SerializeFields starts from
 * the base output and appends the request's text fields, then the user and group JSON blocks.
 * SetContent keeps this class's Content field and the base envelope pointing at the same object.
 */
using App.Logging;
using App.Proxy;
using Support;


namespace Login
{
    public class LoginRequest2 : ResponseEnvelope
    {
        public LoginRequest2()
        {
        }
        /// <summary>
        /// Parses the given text straight away. The result of Load is discarded, so if the parse
        /// fails, Content stays the default empty LoginRequest.
        /// </summary>
        public LoginRequest2(string F)
        {
            this.Load(F);
        }
        public override ResponseData GetContent()
        {
            return this.Content;
        }

        /// <summary>
        /// Stores the request here and passes the same reference to the base, so both hold one
        /// shared object.
        /// </summary>
        public void SetContent(LoginRequest F)
        {
            this.Content = F;
            base.SetContent(this.Content);
        }

        protected override void ParseContent()
        {
            LoginRequest content = (LoginRequest)this.GetContent();
            // Content starts out non-null, so this branch runs only after SetContent(null). It
            // creates a fresh request and registers it with the base as well.
            if (content == null)
            {
                content = new LoginRequest();
                this.SetContent(content);
            }
            base.ParseContent();
            content.origin_ip = jsonp.GetText(StringTable.mM());
            content.servicename = jsonp.GetText(StringTable.mm());
            content.username = jsonp.GetText(StringTable.b());
            content.password = jsonp.GetText(StringTable.mN());
            content.for_username = jsonp.GetText(StringTable.mn());
            content.newpassword = jsonp.GetText(StringTable.mO());
            content.authstatus = jsonp.GetText(StringTable.mo());
            content.securesessionid = jsonp.GetText(StringTable.mP());
            content.groupinfo_json = jsonp.GetText(StringTable.mp());
            content.userinfo_json = jsonp.GetText(StringTable.mQ());
            content.ha = jsonp.GetText(StringTable.mq());
            content.salt = jsonp.GetText(StringTable.mR());
            content.hashlength = jsonp.GetInt(StringTable.mr(), 0);
        }

        /// <summary>
        /// When TryParse fails, this returns false and leaves Content untouched. On success it
        /// returns true after ParseContent has filled Content.
        /// </summary>
        public override bool Load(string c)
        {
            bool flag = this.TryParse(c);
            bool result;
            if (!flag)
            {
                result = flag;
            }
            else
            {
                this.ParseContent();
                result = flag;
            }
            return result;
        }

        public override string SerializeFields(string c)
        {
            string text = base.SerializeFields(c);
            text += StringTable.o();
            // Only this first field passes false as the first argument; every later field passes
            // true.
            FieldWriter.AppendField(false, ref text, StringTable.mM(), this.Content.origin_ip, c, true);
            FieldWriter.AppendField(true, ref text, StringTable.mm(), this.Content.servicename, c, true);
            FieldWriter.AppendField(true, ref text, StringTable.b(), this.Content.username, c, true);
            FieldWriter.AppendField(true, ref text, StringTable.mN(), this.Content.password, c, true);
            FieldWriter.AppendField(true, ref text, StringTable.mn(), this.Content.for_username, c, true);
            FieldWriter.AppendField(true, ref text, StringTable.mO(), this.Content.newpassword, c, true);
            FieldWriter.AppendField(true, ref text, StringTable.mo(), this.Content.authstatus, c, true);
            FieldWriter.AppendField(true, ref text, StringTable.mP(), this.Content.securesessionid, c, true);
            // The JSON blocks bypass AppendField and are appended as they are, and only when
            // non-empty. userinfo is written before groupinfo, the reverse of the order
            // ParseContent reads them.
            bool flag = !string.IsNullOrEmpty(this.Content.userinfo_json);
            if (flag)
            {
                text = text + StringTable.mS() + this.Content.userinfo_json;
            }
            bool flag2 = !string.IsNullOrEmpty(this.Content.groupinfo_json);
            if (flag2)
            {
                text = text + StringTable.ms() + this.Content.groupinfo_json;
            }
            return text;
        }

        public override string SerializeBody(string c)
        {
            return base.SerializeBody(c);
        }

        /// <summary>
        /// Initialised so GetContent and SerializeFields have an object before any Load.
        /// SerializeFields reads its members without a null check.
        /// </summary>
        public LoginRequest Content = new LoginRequest();
    }
}
