/*
 * Role name constants, so checks and assignments share one spelling instead of repeating string
 * literals. Each constant's value is its own name.
 */
namespace Selvavex.Framework.Memberships
{
	public static class RoleNames
	{
		public const string Administrators = "Administrators";
		public const string HostAdmins = "HostAdmins";
		public const string Commenters = "Commenters";
		public const string PowerUsers = "PowerUsers";
		public const string Authors = "Authors";
		public const string Anonymous = "Anonymous";
	}
}
