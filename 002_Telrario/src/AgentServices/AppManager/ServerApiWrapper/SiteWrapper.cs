using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public class SiteWrapper : ISite
    {
        private readonly Site _site;

        public SiteWrapper(Site site)
        {
            _site = site;
        }

        public string Name => _site.Name;

        public IEnumerable<IApplication> Applications => _site.Applications.Select(app => new ApplicationWrapper(app));
    }
}
