/*
 * Sites.aspx: subsites and entities, seen as the signed-in user.
 *   job=subsite&subsite=N | subsite&url=U | current | subsites
 *   | entity&entity=N (or &url=U)&types=T1,T2&permission=P: the entity with its parent, children
 *     (of the given types, or all), files and IsAllowed(P)
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelteTro.API;
using static MelteTro.API.IntranetSecurityLevel;

namespace ExampleApp
{
    public class SitesPage : TextPage
    {
        protected override void Answer(string job)
        {
            // Read once before the switch, so every job that loads by id or URL works as the same
            // user.
            IntranetUser user = Intranet.CurrentIntranetUser;
            switch (job)
            {
                case "subsite":
                    // A url input takes precedence; without it, IntInput throws when subsite is
                    // missing or not a number.
                    WriteEntity("subsite", Input("url") != null
                        ? Intranet.LoadSubsite(Input("url"), user)
                        : Intranet.LoadSubsite(IntInput("subsite"), user));
                    break;
                case "current":
                    WriteEntity("subsite", Intranet.CurrentIntranetSubsite);
                    Line("basepath", Intranet.IntranetVirtualBasePath);
                    break;
                case "subsites":
                    foreach (IntranetEntity subsite in Intranet.ListSubsites(user))
                    {
                        WriteEntity("subsite", subsite);
                    }
                    break;
                case "entity":
                    IntranetEntity entity = Input("url") != null
                        ? Intranet.LoadEntity(Input("url"), user)
                        : Intranet.LoadEntity(IntInput("entity"), user);
                    WriteEntity("entity", entity);
                    // When the entity is null, WriteEntity has already written "no entity", and
                    // the parent, children, files and permission lines are skipped because each of
                    // them needs an entity.
                    if (entity == null)
                    {
                        break;
                    }
                    WriteEntity("parent", entity.GetParent());
                    // No types given asks for children of every type.
                    List<EntityTypes> types = Input("types") == null ? null
                        : Input("types").Split(',').Select(t => (EntityTypes)Enum.Parse(typeof(EntityTypes), t)).ToList();
                    foreach (IntranetEntity child in entity.GetChildren(types))
                    {
                        WriteEntity("child", child);
                    }
                    foreach (KeyValuePair<string, IntranetFile> file in entity.GetFiles())
                    {
                        // Shows the stated FileSize next to the number of bytes actually loaded,
                        // with 0 when FileData is null.
                        Line("file", file.Key, file.Value.Filename, file.Value.FileSize, file.Value.FileData == null ? 0 : file.Value.FileData.Length);
                    }
                    // Read is used when no permission is given; an unknown name throws from
                    // Enum.Parse.
                    var permission = (IntranetPermission)Enum.Parse(typeof(IntranetPermission), Input("permission") ?? "Read");
                    Line("allowed", permission, entity.IsAllowed(permission));
                    break;
            }
        }
    }
}
