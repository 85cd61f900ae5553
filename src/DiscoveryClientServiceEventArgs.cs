using Evvovik.Shared.Core;

namespace Evvovik.Discovery
{
}
