/*
 * Users.aspx: the current user (an anonymous visitor is sent to the login page), a user by actor
 * id or by username and SHA-1 password hash, user search and user groups. No input is named id:
 * the main site reads id=N in any query string as the entity the page is about.
 *   job=current | actor&actor=N | login&username=U&password=P | search&text=T&options=O
 *   | groups | usergroups&actor=N | members&group=G
 */
using System;
using MelteTro.API;

namespace ExampleApp
{
    public class UsersPage : TextPage
    {
        protected override void Answer(string job)
        {
            switch (job)
            {
                case "actor":
                    WriteUser(Intranet.LoadUser(IntInput("actor")));
                    break;
                case "login":
                    WriteUser(Intranet.LoadUser(Input("username"), Hashing.CalculateSHA1(Input("password"))));
                    break;
                case "search":
                    var options = (IntranetUserSearchOptions)Enum.Parse(typeof(IntranetUserSearchOptions), Input("options") ?? "GivenNameSurnameAndUsername");
                    foreach (IntranetUser user in Intranet.SearchUsers(Input("text"), options))
                    {
                        WriteUser(user);
                    }
                    break;
                case "groups":
                    foreach (IntranetUserGroup group in Intranet.ListUserGroups())
                    {
                        Line("group", group.GroupID, group.Name);
                    }
                    break;
                case "usergroups":
                    foreach (IntranetUserGroup group in Intranet.LoadUser(IntInput("actor")).ListGroups())
                    {
                        Line("group", group.GroupID, group.Name);
                    }
                    break;
                case "members":
                    IntranetUserGroup found = Intranet.ListUserGroups().Find(g => g.GroupID == IntInput("group"));
                    foreach (IntranetUser user in found.ListMembers())
                    {
                        WriteUser(user);
                    }
                    break;
                default:
                    WriteUser(Intranet.CurrentIntranetUser);
                    break;
            }
        }
    }
}
