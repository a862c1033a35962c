/// <summary>
/// What a surface is made of; ResourceManager keeps a footstep folder for each value.
/// </summary>
public enum SType
{
    Pavement,
    Gravel,
    Wood,
    Metal,
    Body,
    Snow,
    Chainlink,
    Ice
}
