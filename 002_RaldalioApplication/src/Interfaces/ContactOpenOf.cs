/*
 * A delegate type that takes client ids and asynchronously yields a read-only set of ints.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Raldalio.Application.Interfaces;

public delegate Task<IReadOnlySet<int>> ContactOpenOf(IReadOnlyCollection<int> clientIds);
