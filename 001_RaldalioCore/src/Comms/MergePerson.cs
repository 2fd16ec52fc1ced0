/*
 * Holds one person's names and team, with optional client, key worker and service type.
 */
namespace Raldalio.Core.Comms;

public sealed record MergePerson
(
	string    FirstName        ,
	string    FullName         ,
	string?   ClientFirstName  ,
	string?   ClientFullName   ,
	string?   KeyWorker        ,
	string?   ServiceType      ,
	string    Team
);
