// Stand-in for Amazon.CognitoIdentity (AWSSDK.CognitoIdentity, not served here): the type of an unused field only.
namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials { }
}
