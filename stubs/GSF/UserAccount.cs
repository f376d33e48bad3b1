// Stand-in for GSF.Security.Model.UserAccount (Grid Solutions Framework).

namespace GSF.Security.Model
{
    public class UserAccount
    {
        public string Name { get; set; }

        public string Password { get; set; }
    }
}
