/*
 * Builds Project entries from a JSON array, keeping only objects whose status is exactly "Active",
 * and stores each id and name as strings. ToString returns the name for display.
 */
using Newtonsoft.Json.Linq;
using DorveDex.Helpers;
using System;
using System.Collections.Generic;

namespace DorveDex.DTO
{
    class Project
    {
        private const string JSON_KEY_ID = "id";
        private const string JSON_KEY_NAME = "project_name";
        public string Id { get; set; }

        public string ProjectName { get; set; }

        public Project() { }

        public Project(JObject inputObject)
        {
            Id = JsonHelper.GetStringValue(inputObject, JSON_KEY_ID);
            ProjectName = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);

        }

        public static List<Project> getProjectsFromArray(JArray jsonArray)
        {
            List<Project> listOfProjects = new List<Project>();

            try
            {
                // An exception, including one from a null jsonArray, ends the loop, and the catch
                // returns the projects kept so far.
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    JObject tempObject = JsonHelper.GetJsonObjectFromArray(jsonArray, i);
                    // Entries with no status, or any other status such as "Inactive", are skipped.
                    if (JsonHelper.GetStringValue(tempObject, "status") != null && JsonHelper.GetStringValue(tempObject, "status").Equals("Active"))
                        listOfProjects.Add(new Project(tempObject));

                }

            }
            catch (System.Exception)
            {
            }

            return listOfProjects;
        }

        public override string ToString()
        {
            return ProjectName;
        }



    }
}
