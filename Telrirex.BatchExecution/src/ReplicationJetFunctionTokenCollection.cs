/*
 * Groups parsed function tokens by sheet name, each sheet holding its own list. Add appends to a
 * sheet's list, Count totals all lists, and Clear disposes every token before emptying the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GartaDex;

using Telrirex.Data;

namespace Telrirex.BatchExecution
{
    internal class ReplicationJetFunctionTokenCollection<T> where T : ReplicationJetFunctionToken
    {
        #region Fields

        private LargeDictionary<string, List<T>> myJetFunctionTokens;

        #endregion

        #region Properties

        public int Count => JetFunctionTokens.Values.Sum(sheetTokenCollection => sheetTokenCollection.Count);

        private LargeDictionary<string, List<T>> JetFunctionTokens
        {
            get { return myJetFunctionTokens ?? (myJetFunctionTokens = new LargeDictionary<string, List<T>>()); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A null or empty sheet name and a null token throw. TryAdd receives a factory for a new
        /// list and an action that appends the token.
        /// </summary>
        public void Add(string sheetName, T token)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException(nameof(sheetName));
            }

            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            JetFunctionTokens.TryAdd(sheetName, () => new List<T>(), tokens => tokens.Add(token));
        }

        public void Clear()
        {
            foreach (var tokenEntry in JetFunctionTokens)
            {
                foreach (var token in tokenEntry.Value)
                {
                    token.Dispose();
                }
            }

            JetFunctionTokens.Clear();
        }

        /// <summary>
        /// A sheet with no entry yields an empty array instead of a missing-key error.
        /// </summary>
        public IEnumerable<T> GetTokens(string sheetName)
        {
            if (!JetFunctionTokens.ContainsKey(sheetName))
            {
                return new T[0];
            }

            return JetFunctionTokens[sheetName];
        }

        #endregion
    }
}
