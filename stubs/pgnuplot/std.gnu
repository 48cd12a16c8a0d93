# std.gnu: the plot template of i-Spec's gnuplot folder, part of the pgnuplot.exe stand-in (the program's own std.gnu is not here).
# Called by the script the program writes: call 'std.gnu' data title 'x1:x2' 'y1:y2' 'width, height' output.png
set terminal png size @ARG5
set output ARG6
set title ARG2
set xrange [@ARG3]
set yrange [@ARG4]
plot ARG1 with lines notitle
