/*
 * Progress states numbered notStart 0 through done 12, covering file-list fetch, SHA-1 hash
 * mismatch, file download and write, read and timeout.
 */
using UnityEngine;

public enum LoadingStatus
{
    notStart,
    startDownloadFileList,
    completeDownloadFileList,
    failDownloadFileList,
    notEqualSha1Hash,
    completeDownload,     //파일다운로드가 성공했다면

    noNeedDownload,
    startDownloadFile,
    failDownloadFile,        
    failWriteFile,

    readyForRead,        //파일 읽기 성공시
    timeOut,
    done
}   
