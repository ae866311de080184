/*
 * Keeps named SQL query texts in a dictionary that the constructor fills: one selects every
 * syncitems row and the other every accessinfo row.
 */
using System;
using System.Collections.Generic;
using Symeza.Proteam.Web.Services.REST;
using Symeza.Sync.Contracts;
using Symeza.Sync.Proom.LocalResources;
using Symeza.ProSystem.Trace;
using System.Linq;
using Symeza.Sync.DataAccess.Models;
using SystemFile = Symeza.Sync.Contracts.FileSystem.SystemFile;

namespace Symeza.Sync.Proom
{
    internal class DataStorage : IDataStorage
    {
        /// <summary>
        /// Keys are query names and must be unique, because Dictionary.Add throws on a duplicate
        /// key.
        /// </summary>
        private Dictionary<String, String> _commands = new Dictionary<string, string>();

        internal DataStorage()
        {
            _commands.Add("Alle", "select * from syncitems");
            _commands.Add("Accessinfo", "select * from accessinfo");
        }
    }
}
