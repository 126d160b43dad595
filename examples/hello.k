(* KCWin example: prints the sum of 1 to 10 *)
S=0
FOR I=1 TO 10
S=S+I
NEXT
PRINT "SUM=",S,/
