/*
 * Adds, removes, or checks Windows logins on one instance using fixed credentials. Each call
 * builds an action or checker from ScriptBuilder text and hands it to a new InstanceAccessor
 * through ProvideAccessFor, which is given the instance and credentials. No connection state is
 * kept between calls.
 */
namespace Zenbevel.MsSql
{
    public class UserManager
    {
        InstanceInfo Instance;
        Credentials Credentials;

        public UserManager(InstanceInfo instance, Credentials credentials)
        {
            this.Instance = instance;
            this.Credentials = credentials;
        }

        public void AddDomainUser(string domain, string user)
        {
            DomainUserAction domainUserAction = new DomainUserAction(ScriptBuilder.AddDomainUserScript(domain, user));
            InstanceAccessor accessor = new InstanceAccessor(Instance, Credentials);
            accessor.ProvideAccessFor(domainUserAction);
        }

        public void RemoveDomainUser(string domain, string user)
        {
            DomainUserAction domainUserAction = new DomainUserAction(ScriptBuilder.RemoveDomainUserScript(domain, user));
            InstanceAccessor accessor = new InstanceAccessor(Instance, Credentials);
            accessor.ProvideAccessFor(domainUserAction);
        }

        public bool IsDomainUserExist(string domain, string user)
        {
            DomainUserChecker domainUserChecker = new DomainUserChecker(domain, user);
            InstanceAccessor accessor = new InstanceAccessor(Instance, Credentials);
            accessor.ProvideAccessFor(domainUserChecker);
            // IsExist is read only after ProvideAccessFor returns; it is still false if the
            // checker's Process never ran.
            return domainUserChecker.IsExist;
        }
    }
}
