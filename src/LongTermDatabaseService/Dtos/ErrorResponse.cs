/*
 * JSON body the exception middleware sends with a 500 status.
 */
namespace LongTermDatabaseService.Dtos;

[Serializable]
public class ErrorResponse
{
    public string Message { get; init; }
}
