/*
 * Declares a project view model contract whose only member is the OnProjectCreated event.
 */
using System;

namespace Common.Project
{
    public interface IProjectViewModel
    {
        event EventHandler OnProjectCreated;
    }
}
