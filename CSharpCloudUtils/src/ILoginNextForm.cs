/*
 * Lets a form receive client params and an int-taking close callback.
 */
using System;
using CSharpUtils;

namespace CSharpCloudUtils
{
    public interface ILoginNextForm
    {
        void SetClientParams(ClientParams in_clientParams);
        void SetOnCloseAction(Action<int> onCloseAction);
    }
}
