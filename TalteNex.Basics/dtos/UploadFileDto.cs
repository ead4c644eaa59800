/*
 * Pairs local file paths to upload with a payload carrying the document state.
 */
namespace TalteNex.Basics.dtos
{
  public class UploadFileDto
  {  
    public string[] FilePaths { get; set; }
    public UploadFilePayloadDto Payload { get; set; }
  }

  public class UploadFilePayloadDto
  {
    public string DocumentState { get; set; }
  }
}
