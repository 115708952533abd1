// Stand-in for Super Text Mesh's STMTextInfo: the text info handed to an event's listeners (the game reads none of it).
public class STMTextInfo
{
}
