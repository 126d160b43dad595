(* KCWin の例: 1 から 10 までの和を表示する *)
S=0
FOR I=1 TO 10
S=S+I
NEXT
PRINT "SUM=",S,/
