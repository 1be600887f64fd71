// Stand-in for the SimpleJSON library: only the namespace that `using SimpleJSON;` names; nothing in it is called.
namespace SimpleJSON { }
