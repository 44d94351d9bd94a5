// Stand-in for the host POS program's plug-in API, which no registry serves: the host creates each
// class of a plug-in assembly that implements IFrontPlugin through its parameterless constructor and
// disposes it when the host stops.
using System;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
