/*
 * Groups disposable function tokens by sheet name in a dictionary created on first use. Clear
 * disposes every stored token, so the collection owns whatever is added to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;

namespace Telrirex.BatchExecution
{
  internal class ReplicationJetFunctionTokenCollection<T>
    where T : ReplicationJetFunctionToken
  {
    public int Count
    {
      get { return JetFunctionTokens.Values.Sum(sheetTokenCollection => sheetTokenCollection.Count); }
    }

    private LargeDictionary<String, List<T>> JetFunctionTokens
    {
      get { return myJetFunctionTokens ?? (myJetFunctionTokens = new LargeDictionary<string, List<T>>()); }
    }

    public void Add(String sheetName, T token)
    {
      // An empty sheet name is rejected with ArgumentNullException as well.
      if (String.IsNullOrEmpty(sheetName))
      {
        throw new ArgumentNullException("sheetName");
      }

      if (token == null)
      {
        throw new ArgumentNullException("token");
      }

      // TryAdd receives a factory for an empty list and an action that appends the token.
      JetFunctionTokens.TryAdd(sheetName, () => new List<T>(), tokens => tokens.Add(token));
    }

    public void Clear()
    {
      foreach (var sheetTokens in JetFunctionTokens)
      {
        foreach (var token in sheetTokens.Value)
        {
          token.Dispose();
        }
      }

      JetFunctionTokens.Clear();
    }

    public IEnumerable<T> GetTokens(String sheetName)
    {
      // Returns the stored list itself, or an empty array for an unknown sheet.
      return JetFunctionTokens.ContainsKey(sheetName) ? JetFunctionTokens[sheetName] : new T[0];
    }

    private LargeDictionary<String, List<T>> myJetFunctionTokens;
  }
}
