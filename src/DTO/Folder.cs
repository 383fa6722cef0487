/*
 * Turns a JSON array of folder objects into Folder entries, keeping only those whose status is
 * "Active". It then reorders them so each child follows its parent, and records each folder's
 * nesting depth. Ids and parent ids are parsed as doubles, with NaN for missing or unparseable
 * values, and a NaN parent marks a root. ToString uses DepthIndex to indent names, so the sorted
 * list reads as a tree.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using DorveDex.Helpers;

namespace DorveDex.DTO
{
    class Folder
    {

        private const string JSON_KEY_ID = "id";
        private const string JSON_KEY_NAME = "name";
        private const string JSON_KEY_PARENT_ID = "parent";


        public double Id { get; set; }
        public string FolderName { get; set; }
        public double ParentId { get; set; }
        public int DepthIndex { get; set; }

        public Folder() { }


        public Folder(JObject inputObject)
        {
            double tempdouble;
            if (double.TryParse(JsonHelper.GetStringValue(inputObject, JSON_KEY_ID), out tempdouble))
                Id = tempdouble;
            else
                Id = double.NaN;

            FolderName = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);

            if (double.TryParse(JsonHelper.GetStringValue(inputObject, JSON_KEY_PARENT_ID), out tempdouble))
                ParentId = tempdouble;
            else
                ParentId = double.NaN;
        }

        public static List<Folder> getFoldersFromArray(JArray jsonArray)
        {
            List<Folder> folders = new List<Folder>();

            try
            {
                // An exception, including one from a null jsonArray, ends parsing in the catch and
                // keeps the folders added so far.
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    JObject tempObject = JsonHelper.GetJsonObjectFromArray(jsonArray, i);
                    if (JsonHelper.GetStringValue(tempObject, "status") != null && JsonHelper.GetStringValue(tempObject, "status").Equals("Active"))
                        folders.Add(new Folder(tempObject));

                }

            }
            catch (System.Exception)
            {


            }

            //Do some sorting to get the hierarchy right
            try
            {
                // Empty and single-element lists skip sorting and keep DepthIndex 0.
                if (folders != null && folders.Count > 1)
                {
                    List<Folder> tempSortedFolderList = new List<Folder>();
                    //First move all the parents
                    for (int i = 0; i < folders.Count; i++)
                    {
                        if (double.IsNaN(folders[i].ParentId))
                        {
                            folders[i].DepthIndex = 0;
                            tempSortedFolderList.Add(folders[i]);
                            folders.RemoveAt(i);
                            // The decrement stops the next element, which RemoveAt shifted into
                            // slot i, from being skipped.
                            i--;
                        }
                    }

                    int safeIndex = 0;
                    while (folders.Count > 0)
                    {
                        // The sorted list grows while it is scanned, so grandchildren are placed
                        // in the same pass. Each child is inserted at i+1, so siblings end up
                        // reversed: root A with children B then C yields A, C, B.
                        for (int i = 0; i < tempSortedFolderList.Count; i++)
                        {
                            for (int j = 0; j < folders.Count; j++)
                            {
                                if (tempSortedFolderList[i].Id == folders[j].ParentId)
                                {
                                    folders[j].DepthIndex = tempSortedFolderList[i].DepthIndex + 1;
                                    tempSortedFolderList.Insert(i + 1, folders[j]);
                                    folders.RemoveAt(j);
                                    j--;
                                }
                            }
                        }

                        // Folders whose parent never appears are never removed, so this counter
                        // stops the loop after 1001 passes.
                        safeIndex++;
                        if (safeIndex > 1000)
                        { break; }
                    }
                    //Check if there are any leftovers we should add them to the end
                    if (folders.Count > 0)
                    {
                        // These leftovers are appended unindented, with DepthIndex still 0.
                        for (int i = 0; i < folders.Count; i++)
                        {
                            tempSortedFolderList.Add(folders[i]);
                        }

                    }
                    return tempSortedFolderList;
                }
            }
            catch (System.Exception)
            {


            }
            return folders;

        }

        public override string ToString()
        {
            string returnvalue = FolderName;
            for (int i = 0; i < DepthIndex; i++)
            {
                // Four spaces per level, so depth 2 gives eight leading spaces.
                returnvalue = "    " + returnvalue;
            }
            return returnvalue;
        }
    }
}
