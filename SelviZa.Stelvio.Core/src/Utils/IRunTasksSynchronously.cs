/*
 * Declares two Run overloads taking task-returning delegates; the generic one returns T.
 */
using System;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Utils
{
    public interface IRunTasksSynchronously
    {
        void Run(Func<Task> taskFunc);
        T Run<T>(Func<Task<T>> taskFunc);
    }
}
