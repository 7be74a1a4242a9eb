/*
 * Carries the crumb that an event concerns to BreadCrumbControl's handlers; callers supply it
 * through the public constructor, which chains to the private parameterless one.
 */
using System;

namespace Telrirex.Framework.Forms
{
    internal class BreadCrumbEventArgs : EventArgs
    {
        public BreadCrumb Crumb { get; private set; }

        #region Constructors

        public BreadCrumbEventArgs(BreadCrumb crumb) : this()
        {
            Crumb = crumb;
        }

        private BreadCrumbEventArgs()
        {
        }

        #endregion //Constructors
    }
}
