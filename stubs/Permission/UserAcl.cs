// Stand-in for the FISCA.Permission library: UserAcl, what the signed-in user may do.
// The server stand-in keeps no roles, so the rule is plain: a system administrator may execute
// every code and anyone else none. FISCA.Authentication's DSAServices.Login sets Current; before
// any sign-in nobody may execute anything.
namespace FISCA.Permission
{
    public class UserAcl
    {
        private readonly bool _isSysAdmin;

        public UserAcl(bool isSysAdmin)
        {
            _isSysAdmin = isSysAdmin;
        }

        public static UserAcl Current { get; set; } = new UserAcl(false);

        public FeatureAce this[string code]
        {
            get { return new FeatureAce(_isSysAdmin); }
        }
    }

    /// <summary>The user's rights on one permission code.</summary>
    public class FeatureAce
    {
        internal FeatureAce(bool executable)
        {
            Executable = executable;
        }

        public bool Executable { get; }
    }
}
