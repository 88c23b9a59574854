using System;
using System.Linq;

using System.Data.SqlClient;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    /// <summary>
    /// Encapsulates the properties uses to represent a component type in the CMS.
    /// </summary>
    public class CmsComponentProperty
    {
        /// <summary>
        /// The title of the property.
        /// </summary>
        public string Title;
        /// <summary>
        /// The description to display for the property in the component management section
        /// </summary>
        public string Description;
        /// <summary>
        /// The unique key for the component.
        /// </summary>
        public string UniqueKey;
        /// <summary>
        /// Default value for the property when adding a new component of this type.
        /// </summary>
        public string DefaultValue;
        /// <summary>
        /// The control type.
        /// </summary>
        public string ControlType;
        /// <summary>
        /// determines whether or not the property can be edited once the component is instanced.
        /// </summary>
        public bool AllowTemplateEdit;
        /// <summary>
        /// Additional values for the property. Can be used to constrain new or edited values of the property
        /// for example very effective for drop-down selects
        /// </summary>
        public string AdditionalValues;

        /// <summary>
        /// Constructor for Component Properties.
        /// </summary>
        /// <param name="title">human readable title for the property.</param>
        /// <param name="description">Description (use sparingly)</param>
        /// <param name="uniqueKey">The unique key of the component.</param>
        /// <param name="defaultValue">Default value when creating.</param>
        /// <param name="controlType">Control type</param>
        /// <param name="allowTemplateEdit">Allow the user to edit the value in a component template. Should be changed sparingly,
        /// things that affect level urls etc should not allowed to be changed.</param>
        /// <param name="additionalValues">Defaults to string.empty, used in some property types to limit values otherwise.</param>
        public CmsComponentProperty(string title,
            string description,
            string uniqueKey,
            string defaultValue,
            string controlType,
            bool allowTemplateEdit, string additionalValues)
        {
            string logText = "Started structure CmsComponentProperty Constructor " +
                      "title= " + (title ?? "Null") +
                      " description= " + (description ?? "Null") +
                      " uniqueKey= " + (uniqueKey ?? "Null") +
                      " defaultValue= " + (defaultValue ?? "Null") +
                      " controlType= " + (controlType ?? "Null") +
                      " allowTemplateEdit= " + allowTemplateEdit +
                      " additionalValues= " + (additionalValues ?? "Null");
            DBSystemLog.WriteToLogFile(true, "APILog.log", logText);
            
            Title = title;
            Description = description;
            UniqueKey = uniqueKey;
            DefaultValue = defaultValue;
            ControlType = controlType;
            AllowTemplateEdit = allowTemplateEdit;
            AdditionalValues = additionalValues;
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished structure CmsComponentProperty Constructor");
        }

        /// <summary>
        /// Auto create from SQLDataReader
        /// </summary>
        /// <param name="reader"></param>
        public CmsComponentProperty(SqlDataReader reader)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started structure CmsComponentProperty Constructor" +
                                                                                  " reader" + reader["Title"] ?? "Null"
                );

            Title = (string)reader["Title"];
            Description = (string)reader["Description"];
            UniqueKey = (string)reader["ParameterKey"];
            DefaultValue = (string)reader["DefaultValue"];
            ControlType = (string)reader["ControlType"];
            AllowTemplateEdit = (bool)reader["IsTemplateEdit"];
            if (reader["AdditionalValue"] != DBNull.Value)
            {
                AdditionalValues = (string)reader["AdditionalValue"];
            }
            else
            {
                AdditionalValues = string.Empty;
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished structure CmsComponentProperty Constructor");
        }
    }
}
