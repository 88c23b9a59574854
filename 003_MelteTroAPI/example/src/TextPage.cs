/*
 * Base of the example pages: they answer in plain text, one record a line with fields split by
 * "|", so that a person or a test can check the values at a glance. Input comes from the query
 * string or a posted form alike.
 */
using System;
using MelteTro.API;

namespace ExampleApp
{
    public abstract class TextPage : IntranetPage
    {
        protected override void OnLoad(EventArgs e)
        {
            Response.ContentType = "text/plain";
            base.OnLoad(e);
            Answer(Input("job") ?? string.Empty);
        }

        /// <summary>
        /// Query string or form only: Request[name] would also answer server variables such as URL.
        /// </summary>
        protected string Input(string name)
        {
            return Request.QueryString[name] ?? Request.Form[name];
        }

        protected abstract void Answer(string job);

        protected void Line(params object[] fields)
        {
            Response.Write(string.Join("|", fields) + "\n");
        }

        protected int IntInput(string name)
        {
            return int.Parse(Input(name));
        }

        protected void WriteUser(IntranetUser user)
        {
            if (user == null)
            {
                Line("no user");
                return;
            }
            Line("user", user.IntranetActorID, user.Username, user.GivenName, user.Surname, user.EmailAddress);
        }

        protected void WriteEntity(string label, IntranetEntity entity)
        {
            if (entity == null)
            {
                Line("no " + label);
                return;
            }
            Line(label, entity.ID, entity.Title, entity.URL, entity.ParentID);
        }
    }
}
