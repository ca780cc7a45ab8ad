// The HTTP method an ApiRequestSender uses.
public enum RequestType
{
    Get,
    Post
}
