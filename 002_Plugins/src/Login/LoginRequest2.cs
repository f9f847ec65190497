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
        public LoginRequest2(string F)
        {
            this.Load(F);
        }
        public override ResponseData GetContent()
        {
            return this.Content;
        }

        public void SetContent(LoginRequest F)
        {
            this.Content = F;
            base.SetContent(this.Content);
        }

        protected override void ParseContent()
        {
            LoginRequest content = (LoginRequest)this.GetContent();
            if (content == null)
            {
                content = new LoginRequest();
                this.SetContent(content);
            }
            base.ParseContent();
            content.origin_ip = jsonp.D(StringTable.mM());
            content.servicename = jsonp.D(StringTable.mm());
            content.username = jsonp.D(StringTable.b());
            content.password = jsonp.D(StringTable.mN());
            content.for_username = jsonp.D(StringTable.mn());
            content.newpassword = jsonp.D(StringTable.mO());
            content.authstatus = jsonp.D(StringTable.mo());
            content.securesessionid = jsonp.D(StringTable.mP());
            content.groupinfo_json = jsonp.D(StringTable.mp());
            content.userinfo_json = jsonp.D(StringTable.mQ());
            content.ha = jsonp.D(StringTable.mq());
            content.salt = jsonp.D(StringTable.mR());
            content.hashlength = jsonp.A(StringTable.mr(), 0);
        }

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
            FieldWriter.A(false, ref text, StringTable.mM(), this.Content.origin_ip, c, true);
            FieldWriter.A(true, ref text, StringTable.mm(), this.Content.servicename, c, true);
            FieldWriter.A(true, ref text, StringTable.b(), this.Content.username, c, true);
            FieldWriter.A(true, ref text, StringTable.mN(), this.Content.password, c, true);
            FieldWriter.A(true, ref text, StringTable.mn(), this.Content.for_username, c, true);
            FieldWriter.A(true, ref text, StringTable.mO(), this.Content.newpassword, c, true);
            FieldWriter.A(true, ref text, StringTable.mo(), this.Content.authstatus, c, true);
            FieldWriter.A(true, ref text, StringTable.mP(), this.Content.securesessionid, c, true);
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

        public LoginRequest Content = new LoginRequest();
    }
}
