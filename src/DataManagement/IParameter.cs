/*
 * Exposes a parameter set's file name and its runtime Type.
 */
using System;

namespace Camel.DataManagement
{
    public interface IParameter
    {
        string FileName { get; }

        Type Type { get; }
    }
}
