// Namespaces the Builder's files import that hold no type of their own yet.
namespace Connect.Builder.Annotations
{
}

namespace Connect.Builder.Dummies
{
}

namespace Connect.Builder.Inputs
{
}

// Declared here rather than in Connect.Core: inside Connect.Core a Connect.Core.Tools namespace
// would capture the Core files' "Tools.Logging" names, which mean Connect.Tools.
namespace Connect.Core.Tools
{
}
