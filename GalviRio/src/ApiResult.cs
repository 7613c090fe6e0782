/*
 * Plain data classes shaped to receive a login API message: a provider redirect URL, a token and a
 * list of named URLs.
 */
using System.Collections.Generic;

namespace GalviRio
{
    using System.Collections.Generic;

    public class ApiResultMessage
    {
        public string provider_login_page_redirect_url { get; set; }

        public string token { get; set; }

        public List<Dc> dc { get; set; }
    }

    public class Dc
    {
        public string dc_name { get; set; }

        public string url { get; set; }
    }
}
