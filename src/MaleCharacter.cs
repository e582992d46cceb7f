/// <summary>
/// Adds nothing to Character; its type marks the male reporter in typed fields.
/// </summary>
public class MaleCharacter : Character
{
}
